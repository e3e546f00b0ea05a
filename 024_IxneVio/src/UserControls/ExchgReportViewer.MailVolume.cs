/*
 * Builds an hourly mail-volume report for Exchange Online mailboxes and stores it in the report
 * database. When the status control starts the "ExchangeMailItemCount" process, the flow runs in a
 * fixed order. MailVolumeDetails copies the session settings into fields,
 * CheckAndCreateMailVolumeTable opens the connection and ensures the tables exist, and
 * GetMailboxFolderStatistics connects over EWS. GetMailboxFolders then counts items per mailbox,
 * folder, day and hour into the shared DataTable dt, saves it through the chosen database type,
 * and the grid is rebound from dt on the UI thread.
 */
using ExchangeMailExtractor;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.VisualBasic;
using MailSuite.Support;
using SPOnlineReporter;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using Pelvera.Office.Application.UI;
using Pelvera.Office.Application.Logging;
using System.Windows.Data;

namespace IxneVio.UserControls
{
    public partial class ExchgReportViewer : UserControl
    {
        /// <summary>
        /// Shared entry point for processes started by the status control; it turns on the marquee
        /// progress bar and cancel button for every process, then picks the work by process name.
        /// Names other than the two cases below get only the progress-bar setup.
        /// </summary>
        private void ProcessStatus_ProcessStart(object sender, ProcessStartEventArgs e)
        {
            try
            {
                ProcessStatus.ShowProgressBar = true;
                ProcessStatus.CanCancel = true;
                ProcessStatus.MarqueeStyle = true;
                switch (e.ProcessName)
                {
                    // Each case has its own try so a failure is logged under this handler's name
                    // and the outer catch only sees failures from the progress-bar setup.
                    case "ExchgLoadContent":
                        try
                        {
                            LicenseMatrixTableCreate(); //to create LicenseMatrixTable
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ProcessStatus_ProcessStart", ex.Message);
                        }
                        break;
                    case "ExchangeMailItemCount":
                        try
                        {
                            ExchangeMailItemCount();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ProcessStatus_ProcessStart", ex.Message);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ProcessStatus_ProcessStart", ex.Message);
            }
        }       
        /// <summary>
        /// Runs the report only when the recipient collection has at least one entry; otherwise
        /// nothing is copied, created or queried.
        /// </summary>
        private void ExchangeMailItemCount()
        {
            try
            {
                DatabaseSettings dbSetting = new DatabaseSettings();
                string LogFolder = getLogFOlder();
                List<string> columns = new List<string>();
                string XMLReportSettings = string.Format(@"{0}\{1}\{2}.XML", LogFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string xmlSqlServerName = string.Empty;
                string xmlSqlUserName = string.Empty;
                string xmlSqlPassword = string.Empty;
                short xmlSqlAthentication = 0;
                short xmlDBType = 0;
                dbSetting.GetSqlServerSettingsFromXML(XMLReportSettings, ref xmlSqlAthentication, ref xmlSqlServerName, ref xmlSqlUserName, ref xmlSqlPassword, ref xmlDBType, Valuestore.TenantName);
                NetworkCredential nCred = ProfileManagerBase.IsProfileExist(Valuestore.UserName) == true ? (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(Valuestore.UserName) : null;
                // The order matters: MailVolumeDetails fills the SQL settings and DBType that
                // CheckAndCreateMailVolumeTable reads, and that method opens the Sqlconnection,
                // oledbconn and sqliteConn fields that GetMailboxFolders later uses for the
                // session index and for saving rows.
                if (Valuestore.RecipientCollection != null && Valuestore.RecipientCollection.Count > 0)
                {
                    MailVolumeDetails();
                    CheckAndCreateMailVolumeTable();
                    this.GetMailboxFolderStatistics();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExchangeMailItemCount()", ex.Message);
            }
        }
        /// <summary>
        /// Copies the report identity, mailbox selection and database settings from the Valuestore
        /// into this control's fields, and pushes the report id, category and name back into the
        /// Valuestore so both stay in step.
        /// </summary>
        private void MailVolumeDetails()
        {
            try
            {
                this.UserName = Valuestore.UserName;
                this.Password = Valuestore.Password;
                this.ReportId = this.UIReportName;
                this.ReportCategory = this.UIReportType;
                this.ReportName = this.UIReportHeader;
                Valuestore.ReportId = this.ReportId;
                Valuestore.ReportCategory = this.ReportCategory;
                Valuestore.ReportName = this.ReportName;
                this.AllMailbox = Valuestore.AllMailbox;
                this.SpecificMailbox = Valuestore.SpecificMailbox;
                this.RecipientCollection = Valuestore.RecipientCollection;
                this.SqlAthentication = Valuestore.SqlAuthentication;
                this.SqlServerName = Valuestore.SqlServerName;
                this.SqlUserName = Valuestore.SqlUserName;
                this.SqlPassword = Valuestore.SqlPassword;
                this.DBType = Valuestore.DBType;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "MailVolumeDetails", ex.Message);
            }
        }
        /// <summary>
        /// Opens the tenant's report database for the configured type and asks FunctionsOfMA for
        /// the tables this report needs, creating any that are missing. If the connection does not
        /// open, no tables are checked and the connection fields keep whatever OpenSQLConnection
        /// put in them.
        /// </summary>
        private void CheckAndCreateMailVolumeTable()
        {
            try
            {
                FunctionsOfMA objFunc = new FunctionsOfMA();
                string exchangeDbName = Common.GetReportDataBaseName(Valuestore.TenantName, "");
                if (Common.OpenSQLConnection(this.SqlServerName, this.SqlUserName, this.SqlPassword, this.SqlAthentication, exchangeDbName, out this.Sqlconnection, out this.oledbconn, out this.sqliteConn, this.DBType, "",Valuestore.accessdblocation))
                {
                    // The timestamp is taken only after the connection has opened, so it marks the
                    // start of this report run.
                    Valuestore.Timestamp = DateTime.Now.ToString();
                    // GetTableNames returns the table names for this report id, category and name
                    // through the out list, and each one is passed to CheckAndCreateTable on the
                    // same open connection.
                    List<string> columns; FunctionsOfMA.GetTableNames(ReportId, ReportCategory, ReportName, out columns);
                    foreach (string columnTable in columns) { objFunc.CheckAndCreateTable(columnTable, this.Sqlconnection, this.oledbconn, this.sqliteConn, this.DBType, ""); }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckAndCreateMailVolumeTable", ex.Message);
            }
        }
        /// <summary>
        /// Configures the shared Service for Exchange Online with the session credentials, then
        /// hands it to mailExtractor and runs the counting pass synchronously. The grid is rebuilt
        /// only after GetMailboxFolders returns, so dt is complete by the time it is bound.
        /// </summary>
        public void GetMailboxFolderStatistics()
        {
            try
            {
                isCancelled = false;
                // Certificates are accepted only when Validate sees no SSL policy errors.
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(Validate);
                string _Exchangeversion = string.Empty;
                string _Username = string.Empty;
                string _Password = string.Empty;
                string _ClientAccess = string.Empty;
                _Username = Valuestore.UserName;
                _Password = Valuestore.Password;
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(Validate);
                Service.Credentials = new WebCredentials(_Username, _Password);
                Service.WebProxy = setProxy(); //to check the current proxy settings
                Service.TraceEnabled = true;
                // SCP lookup is switched off and the URL is set directly, so the connection always
                // goes to the fixed Office 365 EWS endpoint.
                Service.EnableScpLookup = false;
                Service.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
                // The version, domain and server name passed to the extractor are all empty
                // strings; only the user name and password carry values.
                mailExtractor.Exchangeversion = _Exchangeversion;
                mailExtractor.Username = _Username;
                mailExtractor.Domainname = string.Empty;
                mailExtractor.password = _Password;
                mailExtractor.Servername = string.Empty;
                mailExtractor.GetInput();
                mailExtractor.Connect(Service);
                this.GetMailboxFolders(mailExtractor);
                // BeginInvoke queues the grid update on the control's dispatcher, because WPF
                // controls may only be changed on the thread that owns them.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(() =>
                        {
                            lvReports.Columns.Clear();
                            ProcessStatus.OnProcessStatusUpdate("Loading report data...");
                            // One text column is built for each dt column, bound by caption, which
                            // defaults to the column name. The two bookkeeping columns, matched
                            // case-insensitively, are left out of the grid but stay in dt and are
                            // still passed to LoadColumnsInCombo.
                            foreach (DataColumn column in dt.Columns)
                            {
                                try
                                {
                                    DataGridTextColumn cl = new DataGridTextColumn();
                                    cl.Header = column.Caption;
                                    if (column.Caption.ToLower() != "sessionindex" && column.Caption.ToLower() != "currentdate")
                                    {
                                        cl.Binding = new Binding(column.Caption);
                                        lvReports.Columns.Add(cl);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxFolderStatistics", ex.Message);
                                }
                            }

                            lvReports.ItemsSource = dt.DefaultView; LoadColumnsInCombo(dt);
                        }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxFolderStatistics()", ex.Message);
            }
        }
        private static bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            return true;
        }
        /// <summary>
        /// Certificate callback that accepts a server certificate only when the SslPolicyErrors
        /// value is None, meaning chain, name and availability checks all passed.
        /// </summary>
        private bool Validate(object sender, X509Certificate cert, X509Chain chain, System.Net.Security.SslPolicyErrors ssPolicy)
        {
            return ssPolicy == System.Net.Security.SslPolicyErrors.None;
        }
        /// <summary>
        /// Reads the system default proxy. When it has an address, it attaches the current user's
        /// default network credentials and installs a copy with the same address, bypass-local flag
        /// and bypass list as the process-wide WebRequest.DefaultWebProxy. It returns the original
        /// proxy object, with credentials set only in that case; with no address it is returned
        /// unchanged. An exception is logged and the proxy is still returned.
        /// </summary>
        private static WebProxy setProxy()
        {
            WebProxy _currentproxy = WebProxy.GetDefaultProxy();
            try
            {
                if (_currentproxy.Address != null)
                {
                    bool bypasslocal = _currentproxy.BypassProxyOnLocal;
                    _currentproxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                    Uri _ProxyAdress = _currentproxy.Address;
                    string[] _BypassList = _currentproxy.BypassList;
                    ICredentials _ProxyCredentials = _currentproxy.Credentials;
                    WebRequest.DefaultWebProxy = new WebProxy(_ProxyAdress, bypasslocal, _BypassList, _ProxyCredentials);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchgReportViewer", "setProxy()", ex.Message);
            }
            return _currentproxy;
        }
        /// <summary>
        /// Tests whether the signed-in account can impersonate the given mailbox by pointing the
        /// service at it and binding that mailbox's Junk Email folder. Any failure from the bind
        /// returns false and is logged twice, once with the raw message and once with the user
        /// name. The impersonation id stays set on the service even when the check fails, so the
        /// caller must clear it.
        /// </summary>
        private bool CheckImpersonation(ExchangeService exchgService, string smtpAddress)
        {
            try
            {
                exchgService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, smtpAddress);
                try
                {
                    // HttpHeaders is a dictionary, so the old anchor value is removed first; Add
                    // would throw on a key that is already there, as it is after the first
                    // mailbox.
                    exchgService.HttpHeaders.Remove("X-AnchorMailbox");
                    exchgService.HttpHeaders.Add("X-AnchorMailbox", smtpAddress);
                }
                catch { }
                Folder.Bind(exchgService, WellKnownFolderName.JunkEmail);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckImpersonation", ex.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckImpersonation", string.Format("Application impersonation not assigned for the current user: {0}", Valuestore.UserName));
                return false;
            }
        }
        /// <summary>
        /// Fills a fresh dt with one row per mailbox, per folder and per day in the selected date
        /// range, each holding 24 hourly item counts. In the finally block dt is saved even when
        /// the pass stopped early, so any rows already built are still stored.
        /// </summary>
        private void GetMailboxFolders(ExchangeMail mailExtractor)
        {
            try
            {
                dt = new DataTable();
                CreateColumns(dt); DataRow dr;
                string tablename = "MailVolumeCountSentAndReceived";
                // Sets the session index that every row is stamped with below, using the
                // connection opened by CheckAndCreateMailVolumeTable.
                GetSessionIndex(tablename, Sqlconnection, oledbconn, Valuestore.DBType);
                object FormatCurrentDateTime = null;
                // One timestamp in invariant MM/dd/yyyy HH:mm:ss form is taken for the whole run
                // and shared by all rows. If the conversion throws, CurrentDate is written as
                // null.
                try { DateTime _currentdatetime = DateTime.Now; FormatCurrentDateTime = ConvertValueToDbtype(_currentdatetime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime"); }
                catch { }
                Dictionary<string, string[]> _MailboxUser = new Dictionary<string, string[]>();
                Folder folder = null;
                List<SearchFilter> searchFilterCollection = new List<SearchFilter>();
                List<SearchFilter> readFilterCollection = new List<SearchFilter>();
                List<WellKnownFolderName> _reportFolders = new List<WellKnownFolderName>();
                // "All Custom Folders" leaves the list empty, so no folder is queried and no rows
                // are produced. Any value not matched here, null included, selects both Inbox and
                // Sent Items.
                if (Valuestore.MailVolumeFolders == "Inbox") { _reportFolders.Add(WellKnownFolderName.Inbox); }
                else if (Valuestore.MailVolumeFolders == "Sent Items") { _reportFolders.Add(WellKnownFolderName.SentItems); }
                else if (Valuestore.MailVolumeFolders == "All Custom Folders") { }
                else { _reportFolders.Add(WellKnownFolderName.Inbox); _reportFolders.Add(WellKnownFolderName.SentItems); }
                string DateType = Valuestore.MailItemDateOption;
                // GetRequiredDate returns at most one entry, with the start as key and the end in
                // Value[0]. When it is empty both bounds stay at the current time, so one day is
                // scanned, starting from now rather than from midnight.
                Dictionary<string, string[]> RequireDate = GetRequiredDate(DateType);
                DateTime FromDate = DateTime.Now; DateTime EndDate = DateTime.Now;
                if (RequireDate.Count > 0)
                {
                    foreach (KeyValuePair<string, string[]> r in RequireDate)
                    {
                        // Both strings were made by ToString in the current culture, so parsing
                        // with CurrentCulture reads them back the same way.
                        FromDate = Convert.ToDateTime(r.Key, CultureInfo.CurrentCulture);
                        EndDate = Convert.ToDateTime(r.Value[0], CultureInfo.CurrentCulture);
                    }
                }
                if (Valuestore.RecipientCollection.Count > 0)
                {
                    foreach (KeyValuePair<string, string[]> rc in Valuestore.RecipientCollection)
                    {
                        string _dispname = rc.Key;
                        string _Email = rc.Value[0];
                        // Impersonation state lives on the shared Service. It is reset to null
                        // when the probe fails, and any mailbox but the signed-in account's own
                        // is skipped rather than queried as the signed-in account.
                        if (CheckImpersonation(Service, _Email) == true)
                        {
                            // These are the same values the successful probe already set on the
                            // shared Service.
                            Service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, _Email);
                            try
                            {
                                Service.HttpHeaders.Remove("X-AnchorMailbox");
                                Service.HttpHeaders.Add("X-AnchorMailbox", _Email);
                            }
                            catch { }
                        }
                        else { Service.ImpersonatedUserId = null; if (!string.Equals(_Email, Valuestore.UserName, StringComparison.OrdinalIgnoreCase)) continue; }
                        string _PrimarySmtpAddress = string.Empty;
                        // DateDiff with DateInterval.Day counts whole days between the bounds, and
                        // the loop below runs DiffDays + 1 times. Example: "in the last 7 days"
                        // runs from six days ago at 00:00:00 to today at 23:59:59, so DiffDays is
                        // 6 and 7 daily rows are made for each folder.
                        long DiffDays = DateAndTime.DateDiff(DateInterval.Day, FromDate, EndDate, FirstDayOfWeek.Sunday, FirstWeekOfYear.Jan1);
                        foreach (WellKnownFolderName wfolder in _reportFolders)
                        {
                            // StartDate is a field and is reset here so each folder starts again
                            // at the first day of the range.
                            StartDate = FromDate;
                            folder = Folder.Bind(Service, wfolder);
                            FindFoldersResults subFolder = null;
                            // With subfolders included, a deep FindFolders under the well-known
                            // folder returns all its descendants in one page of up to int.MaxValue
                            // folders. They are searched in addition to the root folder.
                            if (Valuestore.IncludeMailVolumeSubfolders)
                            { FolderView _folderView = new FolderView(int.MaxValue); _folderView.Traversal = Microsoft.Exchange.WebServices.Data.FolderTraversal.Deep; subFolder = Service.FindFolders(wfolder, _folderView); }
                            for (int i = 0; i <= DiffDays; i++)
                            {
                                DateTime dtStart = StartDate;
                                // Each hourly window is 59 minutes 59 seconds long with both
                                // bounds inclusive, so the first window from a midnight start
                                // covers 00:00:00 to 00:59:59.
                                DateTime dtEndtime = dtStart.AddMinutes(59).AddSeconds(59);
                                try
                                {
                                    dr = dt.NewRow(); dr["Display Name"] = rc.Key;
                                    dr["E-mail Address"] = rc.Value[0];
                                    dr["Folder Name"] = wfolder.ToString();
                                    dr["Date"] = StartDate.ToShortDateString();
                                    // Twenty-four windows are walked in order. The items list is
                                    // rebuilt each hour and gathers matches from the root folder
                                    // and every subfolder, and its count becomes that hour's
                                    // value.
                                    for (int time = 1; time <= 24; time++)
                                    {
                                        searchFilterCollection = new List<SearchFilter>();
                                        List<Item> items = new List<Item>();
                                        // The filter uses the received time for every folder, Sent
                                        // Items included.
                                        SearchFilter greaterFilter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, dtStart);
                                        SearchFilter lowerFilter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, dtEndtime);
                                        searchFilterCollection.Add(greaterFilter);
                                        searchFilterCollection.Add(lowerFilter);
                                        SearchFilter searchTimeRange = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterCollection);                                        
                                        #region SearchRootFolderItems
                                        try
                                        {
                                            // Results are read in pages of 100, with the offset
                                            // moving by the page size until the server reports no
                                            // more. Example: 250 matching items take three calls,
                                            // at offsets 0, 100 and 200.
                                            int _oView = 0; int _oViewMax = 100;
                                            FindItemsResults<Item> results = null;
                                            try
                                            {
                                                bool _moreItemsRootFolder = true;
                                                while (_moreItemsRootFolder)
                                                {
                                                    ItemView itemView = new ItemView(_oViewMax, _oView);
                                                    results = folder.FindItems(searchTimeRange, itemView);
                                                    items.AddRange(results.Items);
                                                    if (results.MoreAvailable == false)
                                                    { _moreItemsRootFolder = false; }
                                                    if (_moreItemsRootFolder == true) { _oView += _oViewMax; }
                                                }
                                            }
                                            catch (Exception ex)
                                            { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxFolder - RootFolderCounts", ex.Message); }
                                        }
                                        catch (Exception ex) { }
                                        #endregion

                                        #region SearchSubFolderItems
                                        if (subFolder != null)
                                        {
                                            foreach (Folder cus in subFolder.Folders)
                                            {
                                                try
                                                {
                                                    // Same paging as the root folder, applied to each
                                                    // subfolder and added to the same hourly list, so a
                                                    // subfolder's items count toward the row's folder.
                                                    int _oView1 = 0; int _oViewMax1 = 100;
                                                    FindItemsResults<Item> results = null;
                                                    try
                                                    {
                                                        bool _moreItemsRootFolder1 = true;
                                                        while (_moreItemsRootFolder1)
                                                        {
                                                            ItemView itemView = new ItemView(_oViewMax1, _oView1);
                                                            results = cus.FindItems(searchTimeRange, itemView);
                                                            items.AddRange(results.Items);
                                                            if (results.MoreAvailable == false)
                                                            { _moreItemsRootFolder1 = false; }
                                                            if (_moreItemsRootFolder1 == true) { _oView1 += _oViewMax1; }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxFolder - RootFolderCounts", ex.Message); }
                                                }
                                                catch (Exception ex) { }
                                            }
                                        }
                                        #endregion
                                        // The next window starts one second after this one ends.
                                        // Example: 00:59:59 moves to 01:00:00, which then runs to
                                        // 01:59:59.
                                        dtStart = dtEndtime.AddSeconds(1);
                                        dtEndtime = dtStart.AddMinutes(59).AddSeconds(59);
                                        string sValue = string.Empty;
                                        sValue = string.Format("H{0}", time.ToString());
                                        // The hour number becomes a key H1 through H24, and
                                        // GetColumnName maps that key to the column the count is
                                        // written to.
                                        string selectedColumn = GetColumnName(sValue);
                                        dr[selectedColumn] = items.ToList().Count.ToString();
                                    }
                                    dr["SessionIndex"] = sessionIndex;
                                    dr["CurrentDate"] = FormatCurrentDateTime;
                                    // The row is added only after all 24 hours succeed. An
                                    // exception anywhere in the day drops the whole row without a
                                    // log entry, and the loop still moves on to the next day.
                                    dt.Rows.Add(dr);
                                }
                                catch (Exception ex)
                                { }
                                StartDate = StartDate.AddDays(1);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxFolders", ex.Message); }
            finally
            {
                try
                {
                    string TableName = "MailVolumeCountSentAndReceived";
                    // DBType 1 bulk-copies rows only when there are any. Type 0 and every other
                    // value call LoadInMdb or LoadInSQlite whatever the row count. Failures here
                    // are logged and not rethrown.
                    if (DBType == 1)
                    {
                        if (dt.Rows.Count > 0)
                        { SqlCopy(TableName, dt, (SqlConnection)Sqlconnection); }
                    }
                    else if (DBType == 0)
                    { LoadInMdb(oledbconn, TableName); }
                    else { LoadInSQlite(sqliteConn, TableName); }
                }
                catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDistributionGroupEmail", "SqlCopy-Method " + ex.Message); }
            }
        }
        /// <summary>
        /// Adds 31 untyped (string) columns to the given table: five identity columns, 24 hourly
        /// columns for 00:00 through 23:59, then SessionIndex and CurrentDate. The grid builder and
        /// the persistence step read them by these names.
        /// </summary>
        public void CreateColumns(DataTable dt)
        {
            try
            {
                dt.Columns.Add("Display Name"); dt.Columns.Add("E-mail Address");
                dt.Columns.Add("Folder Path"); dt.Columns.Add("Folder Name");
                dt.Columns.Add("Date");
                dt.Columns.Add("00:00 to 00:59");
                dt.Columns.Add("01:00 to 01:59");
                dt.Columns.Add("02:00 to 02:59");
                dt.Columns.Add("03:00 to 03:59");
                dt.Columns.Add("04:00 to 04:59");
                dt.Columns.Add("05:00 to 05:59");
                dt.Columns.Add("06:00 to 06:59");
                dt.Columns.Add("07:00 to 07:59");
                dt.Columns.Add("08:00 to 08:59");
                dt.Columns.Add("09:00 to 09:59");
                dt.Columns.Add("10:00 to 10:59");
                dt.Columns.Add("11:00 to 11:59");
                dt.Columns.Add("12:00 to 12:59");
                dt.Columns.Add("13:00 to 13:59");
                dt.Columns.Add("14:00 to 14:59");
                dt.Columns.Add("15:00 to 15:59");
                dt.Columns.Add("16:00 to 16:59");
                dt.Columns.Add("17:00 to 17:59");
                dt.Columns.Add("18:00 to 18:59");
                dt.Columns.Add("19:00 to 19:59");
                dt.Columns.Add("20:00 to 20:59");
                dt.Columns.Add("21:00 to 21:59");
                dt.Columns.Add("22:00 to 22:59");
                dt.Columns.Add("23:00 to 23:59");
                dt.Columns.Add("SessionIndex"); dt.Columns.Add("CurrentDate");
            }
            catch (Exception ex)
            { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateColumns", ex.Message); }
        }
        /// <summary>
        /// Turns a named range, matched case-insensitively, into one date or a "start to end" pair,
        /// formatted with MM/dd/yyyy HH:mm:ss at midnight. An unmatched name falls back to the
        /// current time in the default format, with no "to".
        /// </summary>
        public string GetDateRange(string dtrange)
        {
            string strdate = string.Empty;
            switch (dtrange.ToLower())
            {
                case "yesterday":
                    DateTime yesterday = DateTime.Now.AddDays(-1);
                    strdate = yesterday.Date.ToString("MM/dd/yyyy HH:mm:ss");
                    break;
                case "today":
                    strdate = DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss");
                    break;
                case "in the last 7 days":
                    // Going back six days gives a range of seven calendar days, today included.
                    DateTime _7daysAgo = DateTime.Now.AddDays(-6);
                    strdate = string.Format("{0} to {1}", _7daysAgo.Date.ToString("MM/dd/yyyy HH:mm:ss"), DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    break;
                case "last week":
                    DayOfWeek semanaUmdiaatras = DayOfWeek.Sunday; DateTime day = DateTime.Today;
                    // Steps back to the most recent Sunday, which is today when today is Sunday;
                    // last week is then the seven days from the Sunday before it through the
                    // Saturday just ended.
                    while (day.DayOfWeek != semanaUmdiaatras) { day = day.AddDays(-1); }
                    DateTime startOfLastWeek = day.AddDays(-7); DateTime endOfLastWeek = day.AddDays(-1);
                    strdate = string.Format("{0} to {1}", startOfLastWeek.Date.ToString("MM/dd/yyyy HH:mm:ss"), endOfLastWeek.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    break;
                case "this week":
                    DayOfWeek semanaAtual = DayOfWeek.Sunday; DateTime dateNow = DateTime.Today;
                    // The week is Sunday through the following Saturday, found by stepping back
                    // from today to the nearest Sunday.
                    while (dateNow.DayOfWeek != semanaAtual) { dateNow = dateNow.AddDays(-1); }
                    DateTime startOfThisWeek = dateNow; DateTime endOfThisWeek = dateNow.AddDays(6);
                    strdate = string.Format("{0} to {1}", startOfThisWeek.Date.ToString("MM/dd/yyyy HH:mm:ss"), endOfThisWeek.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    break;
                case "last month":
                    // AddMonths keeps the year correct when the current month is January. Only the
                    // year and month of the result are used, with days 1 and DaysInMonth forming
                    // the range.
                    DateTime lastMonth = DateTime.Now.AddMonths(-1);
                    DateTime FirstofLastMonth = new DateTime(lastMonth.Year, lastMonth.Month, 1);
                    DateTime LastOfLastMonth = new DateTime(lastMonth.Year, lastMonth.Month, DateTime.DaysInMonth(lastMonth.Year, lastMonth.Month));
                    strdate = string.Format("{0} to {1}", FirstofLastMonth.Date.ToString("MM/dd/yyyy HH:mm:ss"), LastOfLastMonth.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    break;
                case "this month":
                    DateTime FirstofThisMonth = new DateTime(DateTime.Now.Year, (DateTime.Now.Month), 1);
                    DateTime LastOfThisMonth = new DateTime(DateTime.Now.Year, (DateTime.Now.Month), DateTime.DaysInMonth(DateTime.Now.Year, (DateTime.Now.Month)));
                    strdate = string.Format("{0} to {1}", FirstofThisMonth.Date.ToString("MM/dd/yyyy HH:mm:ss"), LastOfThisMonth.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    break;
                default:
                    strdate = DateTime.Now.ToString();
                    break;
            }
            return strdate;
        }
        /// <summary>
        /// Converts a named range into a single dictionary entry, with the start as key and the end
        /// of the last day (23:59:59) as Value[0], both as current-culture strings. Unrecognised
        /// names give an empty dictionary. A null name or a parse failure is logged and also gives
        /// an empty dictionary, because Add is the last step of each branch.
        /// </summary>
        public Dictionary<string, string[]> GetRequiredDate(string DateRangeValues)
        {
            Dictionary<string, string[]> _Date = new Dictionary<string, string[]>();
            try
            {
                if (DateRangeValues.ToLower() == "today")
                {
                    // For "today" and "yesterday" GetDateRange returns one midnight, and adding
                    // 23:59:59 makes the end of that same day.
                    DateTime MinDate = DateTime.Parse(GetDateRange(DateRangeValues), CultureInfo.InvariantCulture);
                    DateTime MaxDate = MinDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                    _Date.Add(MinDate.ToString(), new string[] { MaxDate.ToString() });
                }
                else if (DateRangeValues.ToLower() == "yesterday")
                {
                    DateTime MinDate = DateTime.Parse(GetDateRange(DateRangeValues), CultureInfo.InvariantCulture);
                    DateTime MaxDate = MinDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                    _Date.Add(MinDate.ToString(), new string[] { MaxDate.ToString() });
                }
                else if (DateRangeValues.ToLower() == "in the last 7 days")
                {
                    // Splitting on "to" leaves spaces around each half, which DateTime.Parse
                    // allows. The end date is moved to 23:59:59 so the whole final day is
                    // included.
                    string[] dates = GetDateRange(DateRangeValues).Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    DateTime MinDate = DateTime.Parse(dates[0], CultureInfo.InvariantCulture);
                    DateTime MaxDate = DateTime.Parse(dates[1], CultureInfo.InvariantCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                    _Date.Add(MinDate.ToString(), new string[] { MaxDate.ToString() });
                }
                else if (DateRangeValues.ToLower() == "this week")
                {
                    string[] dates = GetDateRange(DateRangeValues).Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    DateTime MinDate = DateTime.Parse(dates[0], CultureInfo.InvariantCulture);
                    DateTime MaxDate = DateTime.Parse(dates[1], CultureInfo.InvariantCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                    _Date.Add(MinDate.ToString(), new string[] { MaxDate.ToString() });
                }
                else if (DateRangeValues.ToLower() == "last week")
                {
                    string[] dates = GetDateRange(DateRangeValues).Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    DateTime MinDate = DateTime.Parse(dates[0], CultureInfo.InvariantCulture);
                    DateTime MaxDate = DateTime.Parse(dates[1], CultureInfo.InvariantCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                    _Date.Add(MinDate.ToString(), new string[] { MaxDate.ToString() });
                }
                else if (DateRangeValues.ToLower() == "this month")
                {
                    string[] dates = GetDateRange(DateRangeValues).Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    DateTime MinDate = DateTime.Parse(dates[0], CultureInfo.InvariantCulture);
                    DateTime MaxDate = DateTime.Parse(dates[1], CultureInfo.InvariantCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                    _Date.Add(MinDate.ToString(), new string[] { MaxDate.ToString() });
                }
                else if (DateRangeValues.ToLower() == "last month")
                {
                    string[] dates = GetDateRange(DateRangeValues).Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    DateTime MinDate = DateTime.Parse(dates[0], CultureInfo.InvariantCulture);
                    DateTime MaxDate = DateTime.Parse(dates[1], CultureInfo.InvariantCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                    _Date.Add(MinDate.ToString(), new string[] { MaxDate.ToString() });
                }
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetRequiredDate()", ex.Message); }
            return _Date;
        }
    }
}
