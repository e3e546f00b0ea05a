/*
 * Helper members for a partial report class. They build Exchange Web Services subject filters from
 * a match-mode label and colon-separated words, and open an Exchange service with stored
 * credentials and the default proxy. They also locate the settings XML under the folder
 * getLogFOlder returns and query one of three database kinds (0 OleDb, 1 SqlClient, any other
 * SQLite) for user status counts or table existence. Report tables go through DispatchExports,
 * which sets reportDispatched and then hands the table to local export and/or email according to
 * the XmlDetails flags. Each export first drops columns missing from the custom field list. Most
 * methods catch exceptions, log them through ErrorLog and return a default such as null, an empty
 * table, false or an empty string instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using Pelvera.Office.Application.Logging;
using Microsoft.Exchange.WebServices.Data;
using System.Text;
using System.Globalization;
using MailSuite.Support;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using ExchangeMailExtractor;
using System.ComponentModel;
using System.IO;
using System.Xml.Linq;
using ExchgTaskRunner;
using System.Data.SQLite;
using System.Linq;

namespace ExchangeReports
{
    internal partial class BounceMailReader
    {
        /// <summary>
        /// Source name written with log entries by several methods here; other methods log under
        /// their own literal source names.
        /// </summary>
        string logSource = "DashboardScheduler";

        /// <summary>
        /// Returns null when strUserText is empty, when strComboText matches no mode, or when an
        /// exception is logged, such as a null strComboText with non-empty user text. Modes are
        /// tested case-insensitively by substring, in order. For example, mode "Any of these words"
        /// with text "bounce:failed" yields an Or of two Subject substring tests.
        /// </summary>
        public SearchFilter GetUserSearch(string strComboText, string strUserText)
        {
            List<SearchFilter> exchangeSf = new List<SearchFilter>();
            SearchFilter searchFilter = null;
            try
            {
                if (!string.IsNullOrEmpty(strUserText))
                {
                    // Colons separate the words; the exact-phrase branch ignores this split and
                    // uses the whole text.
                    var words = strUserText.Split(':');
                    if (strComboText.ToLower().Contains("any of these words"))
                    {
                        foreach (string strWord in words)
                        {
                            // Empty segments, as produced by "a::b" or a trailing colon, are
                            // skipped, and each kept word is trimmed.
                            if (!string.IsNullOrEmpty(strWord))
                                exchangeSf.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, strWord.Trim()));

                        }
                        searchFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.Or, exchangeSf);
                    }

                    else if (strComboText.ToLower().Contains("all of these words"))
                    {
                        foreach (string strWord in words)
                        {
                            if (!string.IsNullOrEmpty(strWord))
                                exchangeSf.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, strWord.Trim()));
                        }
                        searchFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, exchangeSf);
                    }
                    else if (strComboText.ToLower().Contains("the exact phrase"))
                    {
                        exchangeSf.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, strUserText.Trim(), ContainmentMode.ExactPhrase, ComparisonMode.IgnoreCase));
                        // The returned filter is a single Subject substring test on the whole
                        // trimmed text, colons included; it is built separately from the entry
                        // added to exchangeSf.
                        searchFilter = new SearchFilter.ContainsSubstring(ItemSchema.Subject, strUserText.Trim());
                    }

                    else if (strComboText.ToLower().Contains("none of these words"))
                    {
                        foreach (string strWord in words)
                        {
                            if (!string.IsNullOrEmpty(strWord))
                                exchangeSf.Add(new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.Subject, strWord.Trim())));
                        }
                        searchFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, exchangeSf);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetUserSearch", ex.Message);
            }
            return searchFilter;
        }

        /// <summary>
        /// Builds "&lt;folder&gt;\&lt;suite settings folder&gt;\ServerSettings.XML" from
        /// getLogFOlder and lets DatabaseSettings read it for the current tenant. The returned
        /// object is the connection, and databaseType is written back through ref. Server, user
        /// name, password and DBFlag are filled by the call but discarded. After a logged exception
        /// the result is the empty string rather than a connection, so callers should check its
        /// type before casting.
        /// </summary>
        private object GetDatabaseSettings(ref short databaseType)
        {
            object _connection = "";
            try
            {
                var database = new SPOnlineReporter.DatabaseSettings();
                string DBType = getLogFOlder();
                short DBFlag = 0;
                string Server = string.Empty;
                string Username = string.Empty;
                string Password = string.Empty;
                string Path = string.Format("{0}\\{1}\\{2}.XML", DBType, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                _connection = database.GetSqlServerSettingsFromXML(Path, ref DBFlag, ref Server, ref Username, ref Password, ref databaseType, Valuestore.TenantName);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetDBConnection", ex.Message);
            }
            return _connection;
        }

        /// <summary>
        /// Builds an Exchange service with the Valuestore credentials, full tracing and the default
        /// proxy, then passes it to ExchangeMail's Connect. Failures are not caught here and reach
        /// the caller.
        /// </summary>
        private ExchangeService CreateExchangeService()
        {
            ExchangeMail mailbox = new ExchangeMail();

            var service = new ExchangeService();
            // This assignment is process-wide: every later HTTPS request in the application is
            // checked by ValidateServerCertificate, not just the Exchange calls.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
            service.Credentials = new WebCredentials(Valuestore.UserName, Valuestore.Password);

            // Proxy setting
            service.WebProxy = GetDefaultWebProxy();


            #region service configuration
            service.TraceEnabled = true;
            service.TraceFlags = TraceFlags.All;
            // Active Directory SCP lookup is turned off because the endpoint is set directly
            // below.
            service.EnableScpLookup = false;
            // Setting Exchange service url 
            #endregion
            service.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
            mailbox.Username = Valuestore.UserName;
            mailbox.Domainname = string.Empty;
            mailbox.password = Valuestore.Password;
            mailbox.Servername = string.Empty;
            mailbox.GetInput();
            mailbox.Connect(service);
            return service;
        }

        /// <summary>
        /// Reads the connection the same way as GetDatabaseSettings and takes the highest [MSession
        /// IndexID] as the latest session. Within that session it counts rows whose [Last Login] is
        /// on or before returnVal as inactive and counts all rows as the total. Active equals total
        /// minus inactive: with a total of 50 and 12 inactive, the rows are Active 38 and InActive
        /// 12. An unknown databaseType, or any logged exception such as an empty table whose MAX is
        /// DBNull, returns a table with no rows.
        /// </summary>
        private DataTable GetActiveStatusTable(string tableName, string returnVal)
        {
            DataTable dt = new DataTable();
            try
            {
                object count = "";
                var database = new SPOnlineReporter.DatabaseSettings();
                string DBType = getLogFOlder();
                string Path = string.Format("{0}\\{1}\\{2}.XML", DBType, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string Server = string.Empty;
                string Username = string.Empty;
                string Password = string.Empty;
                short DBFlag = 0;
                short databaseType = 0;
                var _connection = database.GetSqlServerSettingsFromXML(Path, ref DBFlag, ref Server, ref Username, ref Password, ref databaseType, Valuestore.TenantName);

                if (databaseType == 0)
                {
                    OleDbConnection _oleConnection = (OleDbConnection)_connection;
                    // tableName is placed into the SQL text as-is, so it must be a valid table
                    // identifier for the target database.
                    using (OleDbCommand cmd = new OleDbCommand("select MAX([MSession IndexID]) from " + tableName, _oleConnection))
                    {
                        count = cmd.ExecuteScalar();
                    }
                    int count1;
                    int total;
                    // In the OleDb branch returnVal is embedded between # signs as a date literal,
                    // so it must be date text that the provider accepts.
                    using (OleDbCommand cmd = new OleDbCommand("select Top 10 COUNT(*) from " + tableName + $" where [Last Login] <= #{returnVal}# and [MSession IndexID] = {(int)count}", _oleConnection))
                    {
                        count1 = (int)cmd.ExecuteScalar();
                    }
                    using (OleDbCommand cmd = new OleDbCommand("select Top 10 COUNT(*) from " + tableName + $" where [MSession IndexID] = {(int)count}", _oleConnection))
                    {
                        total = (int)cmd.ExecuteScalar();
                    }
                    int activeUsers = int.Parse(total.ToString()) - int.Parse(count1.ToString());
                    dt.Columns.Add(new DataColumn("Status", typeof(string)));
                    dt.Columns.Add(new DataColumn("User Count", typeof(int)));
                    dt.Rows.Add("Active", activeUsers);
                    dt.Rows.Add("InActive", count1);
                    dt.AcceptChanges();
                }
                else if (databaseType == 1)
                {
                    SqlConnection _sqlConnection = (SqlConnection)_connection;
                    using (SqlCommand cmd = new SqlCommand("select MAX([MSession IndexID]) from " + tableName, _sqlConnection))
                    {
                        count = cmd.ExecuteScalar();
                    }
                    int count1;
                    int total;
                    using (SqlCommand cmd = new SqlCommand("select Top 10 COUNT(*) from " + tableName + $" where [Last Login] <= @lastLogin and [MSession IndexID] = {(int)count}", _sqlConnection))
                    {
                        // Here returnVal travels as a parameter; a null value is sent as an empty
                        // string.
                        cmd.Parameters.AddWithValue("@lastLogin", (object)returnVal ?? string.Empty);
                        count1 = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                    using (SqlCommand cmd = new SqlCommand("select Top 10 COUNT(*) from " + tableName + $" where [MSession IndexID] = {(int)count}", _sqlConnection))
                    {
                        total = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                    // The parse round-trip leaves the values unchanged; Active is simply total
                    // minus inactive.
                    int activeUsers = int.Parse(total.ToString()) - int.Parse(count1.ToString());
                    dt.Columns.Add(new DataColumn("Status", typeof(string)));
                    dt.Columns.Add(new DataColumn("User Count", typeof(int)));
                    dt.Rows.Add("Active", activeUsers);
                    dt.Rows.Add("InActive", count1);
                    dt.AcceptChanges();
                }
                else if (databaseType == 2)
                {

                    // The SQLite provider returns integer results as Int64, so MAX is converted
                    // through int.Parse of its text instead of the direct (int) unboxing used in
                    // the other branches.
                    SQLiteConnection _sqLiteConnection = (SQLiteConnection)_connection;
                    using (SQLiteCommand cmd = new SQLiteCommand("select MAX([MSession IndexID]) from " + tableName, _sqLiteConnection))
                    {
                        count = cmd.ExecuteScalar();
                    }
                    int count1;
                    int total;
                    using (SQLiteCommand cmd = new SQLiteCommand("select COUNT(*) from " + tableName + $" where [Last Login] <= @lastLogin and [MSession IndexID] = {int.Parse(count.ToString())}", _sqLiteConnection))
                    {
                        cmd.Parameters.AddWithValue("@lastLogin", (object)returnVal ?? string.Empty);
                        count1 = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                    using (SQLiteCommand cmd = new SQLiteCommand("select COUNT(*) from " + tableName + $" where [MSession IndexID] = {int.Parse(count.ToString())}", _sqLiteConnection))
                    {
                        total = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                    int activeUsers = int.Parse(total.ToString()) - int.Parse(count1.ToString());
                    dt.Columns.Add(new DataColumn("Status", typeof(string)));
                    dt.Columns.Add(new DataColumn("User Count", typeof(int)));
                    dt.Rows.Add("Active", activeUsers);
                    dt.Rows.Add("InActive", count1);
                    dt.AcceptChanges();
                }
            }
            catch (Exception ex)
            {
                // Errors from this method are logged under a different source name than logSource.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ChartingReportThree", "ActiveStatus(string tableName, string returnVal)", ex.Message);
            }

            return dt;
        }

        DataTable reportTable = new DataTable();

        public static Microsoft.SharePoint.Client.ClientContext context = null;
        static System.Net.CookieCollection authCookies = null;
        static string lastMessage = string.Empty;
        /// <summary>
        /// Static status text shared by every instance and readable from other classes; it starts
        /// as "Processing...".
        /// </summary>
        public static string strScheduler = "Processing...";

        /// <summary>
        /// reportDispatched is set before either flag is checked, so it is true even when neither
        /// export is enabled. When both flags are set, the local export runs before the email, and
        /// reportName is passed as the htmlPath argument of each.
        /// </summary>
        private void DispatchExports(XmlDetails xmldetails, string reportName, System.Data.DataTable dt)
        {
            reportDispatched = true;
            if (xmldetails.ExportChecked)
            {
                ExportToLocal(xmldetails, dt, reportName);
            }
            if (xmldetails.EmailChecked)
            {
                ExportByEmail(xmldetails, dt, reportName);
            }
        }

        /// <summary>
        /// This method is used to Convert List<t> to datatable
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data"></param>
        /// <returns></returns>
        public DataTable ConvertToDataTable<T>(IList<T> data)
        {
            // Creates one column for each public property of T, found through TypeDescriptor.
            // Nullable property types are unwrapped because a DataTable column cannot have a
            // Nullable type.
            PropertyDescriptorCollection props =
                TypeDescriptor.GetProperties(typeof(T));
            DataTable table = new DataTable();
            for (int i = 0; i < props.Count; i++)
            {
                PropertyDescriptor prop = props[i];
                table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
            }
            foreach (T item in data)
            {
                DataRow row = table.NewRow();
                for (int i = 0; i < props.Count; i++)
                {
                    PropertyDescriptor prop = props[i];
                    // Null property values are stored as DBNull, which is how a DataRow represents
                    // missing data.
                    row[prop.Name] = prop.GetValue(item) ?? DBNull.Value;
                }
                table.Rows.Add(row);
            }
            // T must expose properties named Key and Value, as KeyValuePair does; otherwise
            // Columns["Key"] is null, and the exception reaches the caller because this method has
            // no catch. With KeyValuePair<string, double>, the columns become "SMTP Address" and
            // "Attachment Size(MB)".
            table.Columns["Key"].ColumnName = "SMTP Address";
            table.Columns["Value"].ColumnName = "Attachment Size(MB)";
            table.AcceptChanges();
            return table;
        }


        static bool IsHttpsUrl(string url)
        {
            bool isHttps = false;
            Uri uri = new Uri(url);
            if (uri.Scheme == "https")
            {
                isHttps = true;
            }
            return isHttps;
        }



        /// <summary>
        /// CreateExchangeService installs this callback globally. The sender, certificate and chain
        /// arguments are not inspected; the decision rests only on the errors flags.
        /// </summary>
        private static bool ValidateServerCertificate(
                         Object obj,
                         X509Certificate certificate,
                         X509Chain chain,
                         SslPolicyErrors errors)
        {
            // Only certificates that pass the platform's chain and name validation are accepted.
            return errors == SslPolicyErrors.None;
        }



        string tempFolder = string.Empty;

        string logFolderCache = string.Empty;

        string reportTitle = string.Empty;
        /// <summary>
        /// This method is used to get the application data folder
        /// </summary>
        public static string getLogFOlder()
        {
            // Ensures the config folder under the common application data folder exists, then
            // looks for settings.xml there. Without that file the result is a folder under Common
            // Documents. When the file exists, each AppdataFolder element's Location child is read
            // and the last one wins. A file with no such element leaves the path empty, so
            // CreateDirectory throws, the error is logged and "" is returned.
            string logpath = string.Empty;
            try
            {
                string settingsfile = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "1x", "Config");
                if (!Directory.Exists(settingsfile))
                    Directory.CreateDirectory(settingsfile);
                string filepath = string.Format("{0}\\settings.xml", settingsfile);
                if (!File.Exists(filepath))
                {
                    logpath = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    foreach (XElement element in XDocument.Load(filepath).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            // A missing Location child throws here; the error is logged and the
                            // loop moves on to the next AppdataFolder element.
                            logpath = element.Element("Location").Value;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("GetInventory", "EvalSiteRead", ex.Message);
                        }
                    }
                }
                // The chosen folder is created if needed, so callers can build file paths under it
                // right away.
                if (!Directory.Exists(logpath))
                    Directory.CreateDirectory(logpath);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getlogfolder()", ex.Message);
            }
            return logpath;
        }

        /// <summary>
        /// This method is used to check proxy settings
        /// </summary>
        /// <returns></returns>
        private bool HasDefaultProxy()
        {
            // When no proxy is configured, Address is null and reading AbsoluteUri throws. The
            // catch turns that into false, so the result is true exactly when a default proxy
            // address exists.
            bool ProxyNeeded = false;
            try
            {
                if (System.Net.WebProxy.GetDefaultProxy().Address.AbsoluteUri != string.Empty)
                {
                    ProxyNeeded = true;
                }
            }
            catch (Exception)
            {
                ProxyNeeded = false;
            }
            return ProxyNeeded;
        }


        /// <summary>
        /// Exports the specified Dashboard based on schedule Condition
        /// </summary>
        /// <param name="rptdetails"></param>
        /// <param name="htmlPath"></param>
        /// <param name="dt"></param>
        private void ExportToLocal(XmlDetails rptdetails, DataTable dt, string htmlPath, string v = "")
        {
            try
            {
                // The evaluation flag comes from SPOnlineReporter.SPProduct here, while
                // ExportByEmail reads it from Valuestore. Nothing is written when ExportPath is
                // empty, when dt is null, or when OverwriteConditions is neither "overwrite" nor
                // "rename".
                bool isEvalVersion;
                ExportExchg Excel = new ExportExchg();
                if (SPOnlineReporter.SPProduct.gVssEvalType == SPOnlineReporter.SPProduct.VSSEvalType.Evaluation)
                    isEvalVersion = true;
                else
                    isEvalVersion = false;
                if (!string.IsNullOrEmpty(rptdetails.ExportPath) && dt != null)
                {
                    List<string> lstCustomFIelds = new List<string>();
                    // strCustomFields1 is a comma-separated list of column names to keep; each
                    // entry is trimmed. An empty list keeps every column.
                    if (!string.IsNullOrEmpty(rptdetails.strCustomFields1))

                        foreach (var item in rptdetails.strCustomFields1.Split(','))
                        {
                            string fields = item.Trim();
                            fields = fields.TrimStart();
                            fields = fields.TrimEnd();
                            lstCustomFIelds.Add(fields);
                        }

                    var dtview = new DataView(dt);
                    // dtcustom is an independent copy, so removing columns never changes the
                    // caller's dt.
                    DataTable dtcustom = dtview.ToTable().Copy();
                    if (lstCustomFIelds.Count > 0)
                    {
                        // The loop enumerates the columns of a separate ToTable result, so
                        // removing columns from dtcustom does not alter the collection being
                        // enumerated.
                        foreach (DataColumn dc in dtview.ToTable().Columns)
                        {
                            // The match is exact and case-sensitive after "||" in the column name
                            // becomes "-": a column "Mailbox||Size" is kept when the list contains
                            // "Mailbox-Size".
                            if (!lstCustomFIelds.Contains(dc.ColumnName.Replace("||", "-")))
                                dtcustom.Columns.Remove(dc.ColumnName);
                        }
                    }

                    if (rptdetails.OverwriteConditions == "overwrite")
                        Excel.ExporttoLocal(dtcustom, rptdetails.ExportPath, ExchgTaskRunner.OverwriteCondition.overwrite, htmlPath, isEvalVersion, v);

                    else if (rptdetails.OverwriteConditions == "rename")
                        Excel.ExporttoLocal(dtcustom, rptdetails.ExportPath, OverwriteCondition.rename, htmlPath, isEvalVersion, v);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "ProcessExport", ex.Message);
            }


        }

        /// <summary>
        /// Sends a mail to email addresses specified on schedule Condition
        /// </summary>
        /// <param name="rptdetails"></param>
        /// <param name="htmlPath"></param>
        /// <param name="dt"></param>
        private void ExportByEmail(XmlDetails rptdetails, DataTable dt, string htmlPath, string v = "")
        {
            try
            {
                // Applies the same column filtering as ExportToLocal but without the ExportPath
                // and null-table checks. The filtered table is always passed to ExporttoScheduler,
                // which receives the full XmlDetails.
                ExchgEmailFile emailfile = new ExchgEmailFile();

                bool isEvalVersion;
                if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.Evaluation)
                    isEvalVersion = true;
                else
                    isEvalVersion = false;
                List<string> lstCustomFIelds = new List<string>();
                if (!string.IsNullOrEmpty(rptdetails.strCustomFields1))

                    foreach (var item in rptdetails.strCustomFields1.Split(','))
                    {
                        string strval = item.Trim();
                        strval = strval.TrimStart();
                        strval = strval.TrimEnd();
                        lstCustomFIelds.Add(strval);
                    }

                var dtview = new DataView(dt);
                DataTable dtcustom = dtview.ToTable().Copy();
                if (lstCustomFIelds.Count > 0)
                {
                    foreach (DataColumn dc in dtview.ToTable().Columns)
                    {
                        if (!lstCustomFIelds.Contains(dc.ColumnName.Replace("||", "-")))
                            dtcustom.Columns.Remove(dc.ColumnName);
                    }
                }
                emailfile.ExporttoScheduler(rptdetails, dtcustom, htmlPath, isEvalVersion, v);
            }
            catch (Exception ex)
            {

                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "ProcessSendMail", ex.Message);
            }
        }

        /// <summary>
        /// Divides by 1024 while the value is at least 1024 and a larger unit remains. The fraction
        /// is taken from the previous integer quotient, and up to two decimals are shown. 1536
        /// gives 1.5 and "1.5 KB"; 1,610,612,736 goes to 1572864, then 1536, then 1.5, giving "1.5
        /// GB". Values under 1024, negatives included, are printed with "B".
        /// </summary>
        public string FormatBytes(long bytes)
        {
            string[] Suffix = { "B", "KB", "MB", "GB", "TB" };
            int i;
            double dblSByte = bytes;
            for (i = 0; i < Suffix.Length && bytes >= 1024; i++, bytes /= 1024)
            {
                dblSByte = bytes / 1024.0;
            }
            return String.Format("{0:0.##} {1}", dblSByte, Suffix[i]);
        }

        /// <summary>
        /// Reads the input two characters at a time as base-16 bytes, so "0AFF" becomes {0x0A,
        /// 0xFF}. An odd-length input makes the last Substring call throw.
        /// </summary>
        private static byte[] HexToBytes(string input)
        {
            var bytes = new byte[input.Length / 2];
            for (int i = 0; i < input.Length; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(input.Substring(i, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// When a system proxy address exists, default network credentials are attached and
        /// WebRequest.DefaultWebProxy is replaced process-wide with an equivalent proxy. Without an
        /// address the proxy is returned unchanged, meaning a direct connection.
        /// </summary>
        private static System.Net.WebProxy GetDefaultWebProxy()
        {
            System.Net.WebProxy webProxy = System.Net.WebProxy.GetDefaultProxy();

            if (webProxy.Address != null)
            {
                webProxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy(webProxy.Address, webProxy.BypassProxyOnLocal, webProxy.BypassList, webProxy.Credentials);
            }
            return webProxy;
        }

        /// <summary>
        /// Walks the tree depth-first, appending each child before descending into it; the starting
        /// folder itself is not added. subFolders is both the accumulator and the return value, so
        /// pass an empty collection to get only this tree. The int.MaxValue page size asks for all
        /// children in one call.
        /// </summary>
        private Collection<Folder> CollectSubFolders2(Folder folder, Collection<Folder> subFolders)
        {
            try
            {
                FolderView fvFolderView = new FolderView(int.MaxValue);
                FindFoldersResults findFolderResults = folder.FindFolders(fvFolderView);
                foreach (Folder subfolder in findFolderResults.Folders)
                {
                    try
                    {
                        subFolders.Add(subfolder);
                        // Each child is queried once for this count and again in the recursive
                        // call, so folders with children cost two requests.
                        if (subfolder.FindFolders(fvFolderView).TotalCount > 0)
                        {
                            CollectSubFolders2(subfolder, subFolders);
                        }
                    }
                    catch (Exception ex)
                    {
                        // An error at one child is logged and the loop continues. A child already
                        // added stays in the list even if its descendants could not be read.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetSubFOlders_foreach", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetSubFOlders", ex.Message);
            }
            return subFolders;
        }

        /// <summary>
        /// Applies the same rule as ValidateServerCertificate: returns true only when errors is
        /// SslPolicyErrors.None.
        /// </summary>
        private bool AcceptAnyCertificate(Object obj, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }

        // Bytes
        string[] sizeUnits = { "bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

        /// <summary>
        /// Only the connection that matches DBType is used, and the others may be null. DBType 0
        /// uses OleDb, 1 uses SQL Server and any other value uses SQLite. The connection must
        /// already be open; otherwise false is returned without a query.
        /// </summary>
        public static bool DoesTableExistInDatabase(string TableName, SqlConnection connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType)
        {
            bool blnResult = false;
            Object objVal = null;
            try
            {
                if (DBType == 0)
                {
                    if (oledbconn != null && oledbconn.State == ConnectionState.Open)
                    {

                        DataTable dt = null;

                        dt = oledbconn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);


                        for (int i = 0; i < dt.Rows.Count; i++)
                        {

                            // Only rows of type "TABLE" count, so views and system tables are
                            // ignored. The name comparison is exact and case-sensitive.
                            if (dt.Rows[i].ItemArray[dt.Columns.IndexOf("TABLE_TYPE")].ToString() == "TABLE" && dt.Rows[i].ItemArray[dt.Columns.IndexOf("TABLE_NAME")].ToString() == TableName)
                                blnResult = true;


                        }


                    }
                }
                else if (DBType == 1)
                {
                    if (connection != null && connection.State == ConnectionState.Open)
                    {
                        SqlCommand cmd = new SqlCommand("SELECT name FROM SYS.TABLES WHERE [name]=" + Quotes(TableName), connection);
                        objVal = cmd.ExecuteScalar();
                        cmd.Dispose();

                        // string.CompareTo is case-sensitive, so a row the server finds through a
                        // case-insensitive collation still yields false unless the case matches.
                        if ((objVal != null) && (TableName.CompareTo(objVal) == 0))
                            blnResult = true;
                    }
                }
                else
                {
                    if (sqliteConn != null && sqliteConn.State == ConnectionState.Open)
                    {
                        // This branch quotes the name with Common.Quotes from MailSuite.Support,
                        // while the SQL Server branch uses the Quotes method below.
                        SQLiteCommand cmd = new SQLiteCommand($"SELECT name FROM sqlite_master WHERE type = 'table' and name = {MailSuite.Support.Common.Quotes(TableName)} ORDER BY 1", sqliteConn);
                        objVal = cmd.ExecuteScalar();
                        cmd.Dispose();

                        if ((objVal != null) && (TableName.CompareTo(objVal) == 0))
                            blnResult = true;
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ChartingReportOne", "DoesTableExistsInDatabase", ex.Message);
            }
            return blnResult;
        }

        /// <summary>
        /// Wraps the text in single quotes and doubles any embedded quote, so O'Brien becomes
        /// 'O''Brien'. Null or empty input returns "" with no quotes.
        /// </summary>
        public static string Quotes(string varData)
        {
            if (!String.IsNullOrEmpty(varData))
                return "'" + varData.Replace("'", "''") + "'";
            else
                return "";
        }

        /// <summary>
        /// Normalises loose input for the column type named by datatype. Null becomes the matching
        /// SqlTypes Null, or TimeSpan.Zero for TimeSpan. If parsing fails, the error is logged and
        /// the value from before the switch is returned.
        /// </summary>
        private object ConvertValueToDbType(object value, string datatype)
        {
            try
            {
                // This quote doubling applies only when datatype is "System.String"; such values
                // then fall through to the default case.
                if (value != null && datatype == "System.String" && value.ToString().Contains("'"))
                    value = value.ToString().Replace("'", "''");
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("GetConfiguration", "convertvaluetodbtype_singlequote", ex.Message);
            }
            var _value = value;
            try
            {
                switch (datatype)
                {
                    case "System.Int64":

                        if (value == null)
                            _value = System.Data.SqlTypes.SqlInt64.Null;
                        else
                        {
                            // Both commas and periods are stripped before an integer parse, so
                            // "1,234" becomes 1234.
                            if (value.ToString().Contains(","))
                                value = value.ToString().Replace(",", "");
                            if (value.ToString().Contains("."))
                                value = value.ToString().Replace(".", "");
                            _value = Int64.Parse(value.ToString());
                        }

                        break;

                    case "System.Byte[]":

                        if (value == null)
                            _value = System.Data.SqlTypes.SqlBytes.Null;
                        else
                        {
                            byte[] bytes = value as byte[];
                            _value = bytes ?? (new ASCIIEncoding()).GetBytes(value.ToString());
                        }

                        break;

                    case "System.Boolean":

                        if (value == null)
                            _value = System.Data.SqlTypes.SqlBoolean.Null;
                        else
                        {
                            // "yes", "no", "1" and "0" are mapped in any case. Other text must be
                            // a form that Boolean.Parse accepts, such as "True".
                            if (value.ToString().ToLower() == "yes")
                                value = "true";
                            if (value.ToString().ToLower() == "no")
                                value = "false";
                            if (value.ToString().ToLower() == "1")
                                value = "true";
                            if (value.ToString().ToLower() == "0")
                                value = "false";
                            _value = Boolean.Parse(value.ToString());
                        }

                        break;

                    case "System.DateTime":

                        if (value != null)
                        {
                            try
                            {
                                // The invariant culture is tried first and the current culture
                                // second. The result is "yyyy-MM-dd HH:mm:ss" text, not a
                                // DateTime.
                                _value = Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            }
                            catch
                            {
                                _value = Convert.ToDateTime(value, CultureInfo.CurrentCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            }
                            _value = string.Format("{0}", _value);
                        }
                        else
                            _value = System.Data.SqlTypes.SqlDateTime.Null;

                        break;


                    case "System.DateTimeOffset":

                        if (value == null)
                            _value = System.Data.SqlTypes.SqlDateTime.Null;
                        else
                        {
                            // Unlike the DateTime case, only the invariant culture is tried here,
                            // so a failure reaches the outer catch.
                            _value = Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            _value = string.Format("{0}", _value);

                        }
                        break;

                    case "System.Decimal":

                        if (value == null)
                            _value = System.Data.SqlTypes.SqlDecimal.Null;
                        else
                        {
                            // Only commas are removed before Decimal and Double parsing, which
                            // uses the current culture. These two types are returned as numbers
                            // rather than text.
                            if (value.ToString().Contains(","))
                                value = value.ToString().Replace(",", "");
                            _value = decimal.Parse(value.ToString());
                        }
                        break;

                    case "System.Double":

                        if (value == null)
                            _value = System.Data.SqlTypes.SqlDouble.Null;
                        else
                        {
                            if (value.ToString().Contains(","))
                                value = value.ToString().Replace(",", "");
                            _value = double.Parse(value.ToString());
                        }
                        break;

                    case "System.Int32":

                        if (value == null)
                            _value = System.Data.SqlTypes.SqlInt32.Null;
                        else
                        {
                            if (value.ToString().Contains(","))
                                value = value.ToString().Replace(",", "");
                            if (value.ToString().Contains("."))
                                value = value.ToString().Replace(".", "");
                            _value = Int32.Parse(value.ToString());
                        }
                        break;

                    case "System.Single":

                        if (value == null)
                            _value = System.Data.SqlTypes.SqlSingle.Null;
                        else
                        {
                            // Single, Byte, Guid and TimeSpan values are parsed only to check
                            // their format and are then returned as text.
                            _value = float.Parse(value.ToString());
                            _value = string.Format("{0}", _value);
                        }
                        break;

                    case "System.Int16":

                        if (value == null)
                            _value = System.Data.SqlTypes.SqlInt16.Null;
                        else
                        {
                            if (value.ToString().Contains(","))
                                value = value.ToString().Replace(",", "");
                            if (value.ToString().Contains("."))
                                value = value.ToString().Replace(".", "");
                            _value = Int16.Parse(value.ToString());
                        }
                        break;

                    case "System.TimeSpan":

                        if (value == null)
                            _value = System.TimeSpan.Zero;
                        else
                        {
                            _value = TimeSpan.Parse(value.ToString());
                            _value = string.Format("{0}", _value);
                        }
                        break;

                    case "System.Byte":

                        if (value == null)
                            _value = System.Data.SqlTypes.SqlByte.Null;
                        else
                        {
                            _value = byte.Parse(value.ToString());
                            _value = string.Format("{0}", _value);
                        }
                        break;
                    case "System.Guid":

                        if (value == null)
                            _value = System.Data.SqlTypes.SqlGuid.Null;
                        else
                        {
                            _value = Guid.Parse(value.ToString());
                            _value = string.Format("{0}", _value);
                        }
                        break;
                    default:
                        // Any other datatype, System.String included, is returned as its string
                        // form, and null becomes SqlString.Null.
                        if (value == null)
                        {
                            _value = System.Data.SqlTypes.SqlString.Null;
                        }
                        else
                        {
                            _value = value;
                            _value = string.Format("{0}", _value);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "ConvertValueToDbType", ex.Message);
            }
            return _value;
        }
    }
}
