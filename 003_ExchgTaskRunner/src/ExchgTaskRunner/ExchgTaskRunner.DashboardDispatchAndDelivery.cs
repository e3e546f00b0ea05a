/*
 * Runs one scheduled Exchange report task inside a WinForms form and closes the form when the run
 * ends. LoadSettings copies the credentials and report identity into the shared Valuestore and
 * routes dashboard reports by name to reportHandler. GetInfoForTabs is the data pipeline: it reads
 * SQL settings, opens the configured database, creates the report tables, collects data, trims the
 * columns and hands the table to the export and mail methods that reportDetails selects.
 * OnTaskCompleted stops the timers, records the outcome through WriteTaskHistory and closes the
 * form. UI updates check InvokeRequired because the work can run off the UI thread, and errors are
 * logged through ActiveErrorLogWriter instead of being rethrown.
 */
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using SPOnlineReporter;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Exchg = ExchangeMailExtractor;
using Task = System.Threading.Tasks.Task;

namespace ExchgTaskRunner
{
    public partial class ExchgTaskRunner : Form
    {
        #region Task Events

        /// <summary>
        /// Ends a run. It stops both timers, picks the status text and history result from
        /// taskCancelled, logs the outcome, stamps endTime, writes the history row, clears the flag
        /// and closes the form. The history is written before Close, so the row is saved before the
        /// form goes away. Any exception is logged under logSource and stops the remaining steps,
        /// so the form then stays open.
        /// </summary>
        private void OnTaskCompleted()
        {
            elapsedStopwatch.Stop();
            elapsedTimer.Stop();
            string historyResult = string.Empty;
            try
            {
                if (taskCancelled)
                {
                    // WinForms controls may only be touched on their owning thread, so a call from
                    // a worker thread is marshalled through Invoke.
                    if (statusLabel.InvokeRequired)
                    {
                        statusLabel.Invoke((MethodInvoker)delegate
                        {
                            statusLabel.Text = "Copy terminated.";
                        });
                    }
                    else
                    {
                        statusLabel.Text = "Report terminated.";
                    }
                    historyResult = "Report terminated";

                    // ActiveErrorLogWriter is shared static state, so its path is set to the Log
                    // subfolder right before each write.
                    ActiveErrorLogWriter.ErrorLogPath = logFolder + @"\Log";
                    ActiveErrorLogWriter.WriteToLog("ScheduledTask", "RunWorkerCompletedEventArgs()", "Task Canceled");
                }
                else
                {
                    if (statusLabel.InvokeRequired)
                    {
                        statusLabel.Invoke((MethodInvoker)delegate
                        {
                            statusLabel.Text = "Completed...";
                        });
                    }
                    else
                    {
                        statusLabel.Text = "Report Complete...";
                    }
                    historyResult = "Report Complete";

                    ActiveErrorLogWriter.ErrorLogPath = logFolder + @"\Log";
                    ActiveErrorLogWriter.WriteToLog("ScheduledTask", "RunWorkerCompletedEventArgs()", "Task Completed");

                }
                // Fixed pattern with invariant culture gives month/day/year and 24-hour time
                // whatever the machine's culture. It must be set before WriteTaskHistory, which
                // reads endTime.
                endTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                WriteTaskHistory(historyResult);

                // Cleared after the history row is written, so the cancelled state does not carry
                // into anything that runs later on this instance.
                taskCancelled = false;

                // Close is marshalled the same way as the label updates, because this method may
                // run on a worker thread.
                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        this.Close();
                    });
                }
                else
                {
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.ErrorLogPath = logFolder + @"\Log";
                ActiveErrorLogWriter.WriteToLog(logSource, "bgWork_RunWorkerCompleted", ex.Message);
            }
        }

        /// <summary>
        /// Fills the instance members and Valuestore from reportDetails and the report fields, then
        /// dispatches the dashboard. The SQL settings are read back from Valuestore here, so they
        /// hold whatever was last stored there, for example by GetInfoForTabs. If any step throws,
        /// the error is logged and DispatchReportByName is not reached.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                currentSection = "Dashboards";
                UserName = reportDetails.UserName;
                TenantName = reportDetails.TenantName;
                // The password is looked up from the stored profile credential for UserName. A
                // failed lookup throws into the catch below and skips the dispatch.
                Password = new ProfileManager().GetNetworkCredential(UserName).Password;

                MailSuite.Support.Valuestore.UserName = UserName;
                MailSuite.Support.Valuestore.Password = Password;
                MailSuite.Support.Valuestore.TenantName = TenantName;

                ReportId = reportIdKey;
                ReportCategory = reportCategory;
                ReportName = reportHeader;

                MailSuite.Support.Valuestore.ReportId = ReportId;
                MailSuite.Support.Valuestore.ReportCategory = ReportCategory;
                MailSuite.Support.Valuestore.ReportName = ReportName;

                SqlAthentication = MailSuite.Support.Valuestore.SqlAuthentication;
                SqlServerName = MailSuite.Support.Valuestore.SqlServerName;
                SqlUserName = MailSuite.Support.Valuestore.SqlUserName;
                SqlPassword = MailSuite.Support.Valuestore.SqlPassword;
                DBType = MailSuite.Support.Valuestore.DBType;

                // Dispatch comes last because the DS12 branch reads UserName and Password back
                // from Valuestore, which the lines above set.
                DispatchReportByName();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.ErrorLogPath = logFolder + @"\Log";
                ActiveErrorLogWriter.WriteToLog(logSource, "DashboardReport", ex.Message);
            }
        }

        /// <summary>
        /// Resolves the data folder that holds logs, settings and databases. If settings.xml is
        /// missing from the Config folder, the default is a subfolder of CommonDocuments. Otherwise
        /// it is the Location child of each AppdataFolder element, and when there are several, the
        /// last readable one wins. The result folder is created if needed. When settings.xml has no
        /// usable AppdataFolder, folder_path stays empty, CreateDirectory throws, the error is
        /// logged and an empty string is returned.
        /// </summary>
        public static string getLogFOlder()
        {
            string folder_path = string.Empty;
            try
            {
                string settings_folder = $@"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}\Pelvera\Pelvera Office 365 Management Suite\6x\Config";

                // The Config folder is created even when only the default path is used, so the
                // settings lookup below always has a folder to check.
                if (!Directory.Exists(settings_folder))
                    Directory.CreateDirectory(settings_folder);

                string settingsPath = $@"{settings_folder}\settings.xml";
                if (!File.Exists(settingsPath))
                {
                    folder_path = $@"{Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments)}\Pelvera Office 365 Management Suite";
                }
                else
                {
                    XDocument xdoc = XDocument.Load(settingsPath);

                    IEnumerable<XElement> appdataLocation = xdoc.Descendants("AppdataFolder");
                    foreach (XElement node in appdataLocation)
                    {
                        try
                        {
                            // A missing Location element makes Element return null, so Value
                            // throws. That exception is caught per node, and folder_path keeps the
                            // value from an earlier node.
                            folder_path = node.Element("Location").Value;
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("GetInventory", "EvalSiteRead", ex.Message);
                        }
                    }
                }

                if (!Directory.Exists(folder_path))
                    Directory.CreateDirectory(folder_path);
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getlogfolder()", ex.Message);
            }
            return folder_path;
        }
        #endregion

        #region Get Details

        /// <summary>
        /// Main data pipeline for a non-dashboard report. It reads SQL settings for the tenant,
        /// publishes them and the per-tenant database paths to Valuestore, and opens a connection.
        /// It then makes sure the report tables exist, calls GetData and awaits
        /// WaitForDataCollection. Finally it loads the result grid, keeps only the selected
        /// columns, and exports and/or mails it. If the connection cannot be opened, nothing
        /// further happens and no status is shown. Exceptions are logged and swallowed.
        /// </summary>
        public async Task GetInfoForTabs()
        {
            try
            {
                DatabaseSettings dbsettings = new DatabaseSettings();
                string folder = getLogFOlder();
                // For example, a folder of D:\Data resolves to D:\Data\<suite>
                // Settings\ServerSettings.XML.
                string filename = string.Format(@"{0}\{1}\{2}.XML", folder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string _SqlServerName = string.Empty;
                string _SqlUserName = string.Empty;
                string _SqlUserPassword = string.Empty;
                short _AuthenticationMode = 0, _DBType = 0;
                // The locals start empty or zero and keep whatever GetSqlServerSettingsFromXML
                // writes back through ref for this tenant.
                dbsettings.GetSqlServerSettingsFromXML(filename, ref _AuthenticationMode, ref _SqlServerName, ref _SqlUserName, ref _SqlUserPassword, ref _DBType, reportDetails.TenantName);

                SqlAthentication = _AuthenticationMode;
                SqlServerName = _SqlServerName;
                SqlUserName = _SqlUserName;
                SqlPassword = _SqlUserPassword;
                DBType = _DBType;

                // Publishing to Valuestore lets LoadSettings and the shared library code read the
                // same connection settings later.
                MailSuite.Support.Valuestore.SqlAuthentication = SqlAthentication;
                MailSuite.Support.Valuestore.SqlServerName = SqlServerName;
                MailSuite.Support.Valuestore.SqlUserName = SqlUserName;
                MailSuite.Support.Valuestore.SqlPassword = SqlPassword;
                MailSuite.Support.Valuestore.DBType = DBType;

                // Per-tenant database files live in a DB subfolder. Tenant "T1" gives
                // {folder}\DB\T1.mdb and {folder}\DB\T1.sqlite.
                MailSuite.Support.Valuestore.accessdblocation = string.Format(@"{0}\{1}\{2}.mdb", folder, "DB", reportDetails.TenantName);
                MailSuite.Support.Valuestore.SqliteDbLocation = string.Format(@"{0}\{1}\{2}.sqlite", folder, "DB", reportDetails.TenantName);
                MailSuite.Support.Valuestore.TenantName = reportDetails.TenantName;

                ExchgFunctions exchgFunc = new ExchgFunctions();

                string Dbname = Common.GetReportDataBaseName(MailSuite.Support.Valuestore.TenantName, "");

                // OpenSQLConnection returns the SQL, OLE DB and SQLite connections through out
                // parameters, chosen by DBType. The whole collection and delivery block runs only
                // when it returns true.
                if (Common.OpenSQLConnection(SqlServerName, SqlUserName, SqlPassword, SqlAthentication, Dbname, out connection, out oledbconn, out sqliteConn, DBType, "", MailSuite.Support.Valuestore.accessdblocation))
                {
                    // Captured once and passed into GetData, so the same timestamp is used for the
                    // whole run.
                    MailSuite.Support.Valuestore.Timestamp = DateTime.Now.ToString();
                    List<string> tableNames;
                    // The table list depends on report id, category and name. Each table is
                    // checked and created before GetData runs.
                    ExchgFunctions.GetTableNames(ReportId, ReportCategory, ReportName, out tableNames);
                    foreach (string tableName in tableNames)
                    {
                        exchgFunc.CheckAndCreateTable(tableName, connection, oledbconn, sqliteConn, DBType, "");
                    }

                    // GetData receives every run parameter, including mailbox scope, filters,
                    // dates, CSV names and license plans. Results are read only after
                    // WaitForDataCollection below completes.
                    exchgFunc.GetData(MailSuite.Support.Valuestore.TenantName, MailSuite.Support.Valuestore.Url, UserName, Password, SqlServerName, SqlUserName, SqlPassword, SqlAthentication, DBType, ReportId, ReportCategory, ReportName, AllMailbox, SpecificMailbox, RecipientCollection, ItemSearchFilterCollection, MailSuite.Support.Valuestore.dicProxy, ReportTypeValue, StartDate, EndDate, MailSuite.Support.Valuestore.Timestamp, ImportedCsvFileName, ExportedCsvFileName, LicensePlanName, CurrentLocation, lstLicensePlans, dicLicenseplans, SendAsPermission, FullAccessPermission);

                    if (this.InvokeRequired)
                    {
                        this.Invoke((MethodInvoker)delegate
                        {
                            statusLabel.Text = "Collecting report data...";
                            progressBar.Style = ProgressBarStyle.Marquee;
                        });
                    }
                    else
                    {
                        statusLabel.Text = "Collecting report data...";
                        progressBar.Style = ProgressBarStyle.Marquee;
                    }

                    // The grid is loaded only after this await, so DisplayTable sees the collected
                    // data.
                    await WaitForDataCollection();

                    DisplayTable ds = new DisplayTable();
                    DataTable table = ds.LoadGrid();

                    // For reports ESMA1 and EMNO1, the table is rebuilt from its DefaultView,
                    // which carries over any sort or row filter set on that view.
                    if (MailSuite.Support.Valuestore.ReportId == "ESMA1" || MailSuite.Support.Valuestore.ReportId == "EMNO1")
                        table = table.DefaultView.ToTable();

                    if (MailSuite.Support.Valuestore.ReportId == "ESMA1" || MailSuite.Support.Valuestore.ReportId == "EMNO1")
                        table = table.DefaultView.ToTable();

                    // dtResult is a separate copy, so columns can be removed from it while looping
                    // over the columns of another ToTable snapshot. Removing from the collection
                    // being enumerated would throw.
                    DataView skipCheckboxView = new DataView(table);
                    DataTable dtResult = skipCheckboxView.ToTable().Copy();

                    // With an empty selection list, every column is kept.
                    if (lstSelectedColumns1.Count > 0)
                    {
                        foreach (DataColumn dCol in skipCheckboxView.ToTable().Columns)
                        {
                            // Selection names use "-" where column names use "||". A column
                            // "Size||MB" is kept when "Size-MB" is selected, and any column not
                            // matched is removed.
                            if (!lstSelectedColumns1.Contains(dCol.ColumnName.Replace("||", "-")))
                            {
                                dtResult.Columns.Remove(dCol.ColumnName);
                            }
                        }
                    }

                    // Export and email are independent flags. Both may run, and export always runs
                    // first.
                    if (reportDetails.ExportChecked)
                    {
                        if (this.InvokeRequired)
                        {
                            this.Invoke((MethodInvoker)delegate
                            {
                                statusLabel.Text = "Exporting report data...";
                                progressBar.Style = ProgressBarStyle.Marquee;
                            });
                        }
                        else
                        {
                            statusLabel.Text = "Exporting report data...";
                            progressBar.Style = ProgressBarStyle.Marquee;
                        }
                        ExportReportLocally(dtResult);
                    }
                    if (reportDetails.EmailChecked)
                    {
                        // When email is on but neither recipient option is ticked, the code falls
                        // back to SendReportEmail with the manual recipient settings.
                        if (reportDetails.EmailtoManualChecked || reportDetails.EmailtoOwnerChecked)
                        {
                            if (reportDetails.EmailtoManualChecked)
                            {
                                SendReportEmail(dtResult);
                            }
                            if (reportDetails.EmailtoOwnerChecked)
                            {
                                SendMailToOwner(dtResult);
                            }
                        }
                        else
                        {
                            SendReportEmail(dtResult);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getinfofortabs", ex.Message);
            }
        }

        /// <summary>
        /// Routes a dashboard to one reportHandler method. The switch is on
        /// reportDetails.ReportName, not on the ReportId field. Most branches pass reportDetails
        /// with -1, while DS12 instead passes the credentials stored in Valuestore. A name not
        /// listed does nothing.
        /// </summary>
        private void DispatchReportByName()
        {
            string reportId = reportDetails.ReportName;
            switch (reportId)
            {
                case "DS01":
                    reportHandler.FillMailSizeChart(reportDetails, -1);
                    break;
                case "DS02":
                    reportHandler.FillMailCountChart(reportDetails, -1);
                    break;
                case "DS07":
                    reportHandler.FillPublicFolderChart(reportDetails, -1);
                    break;
                case "DS10":
                    reportHandler.FillAdminRole(reportDetails, -1);
                    break;
                case "DS11":
                    reportHandler.FillNumberOfGroup(reportDetails, -1);
                    break;
                case "DS12":
                    reportHandler.EnumerateMobileDevice(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, reportDetails);
                    break;
                case "DS13":
                    reportHandler.FillUserGrid(reportDetails, -1);
                    break;
                case "DSExternal":
                    reportHandler.FillExternalUser(reportDetails, -1);
                    break;
                case "DSMailbox":
                    reportHandler.FillMailboxGrid(reportDetails, -1);
                    break;
                case "DS14":
                    reportHandler.FillSharedFolderGrid(reportDetails, -1);
                    break;
                case "DS16":
                    reportHandler.FillRecentUserGrid(reportDetails, -1);
                    break;
                case "DSRecentGroups":
                    reportHandler.FillRecentGroupGrid(reportDetails, -1);
                    break;
                case "DS19":
                    reportHandler.FillNonAdminUser(reportDetails, -1);
                    break;
                case "DS24":
                    reportHandler.FillTopDistributionGroup(reportDetails, -1);
                    break;
            }
        }

        #endregion

        #region Export & Mail


        /// <summary>
        /// Mails the report table. For the mail growth category, it transposes the table, writes an
        /// .xlsx next to the export path and sends it with SendEmail. For every other category,
        /// ExchgEmailFile.ExporttoLocal is given the table with the mail settings. The trial flag
        /// and the compress option are passed on to these calls.
        /// </summary>
        private void SendReportEmail(DataTable dt)
        {
            int i = 1;
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)delegate
                {
                    statusLabel.Text = "Mailing report data...";
                    progressBar.Style = ProgressBarStyle.Marquee;
                });
            }
            else
            {
                statusLabel.Text = "Mailing report data...";
                progressBar.Style = ProgressBarStyle.Marquee;
            }
            if (i != 0)
            {
                ExchgEmailFile emailFile = new ExchgEmailFile();
                bool CompressExport = reportDetails.EmailCompressChecked;

                bool isTrialVersion = false;

                CheckEval(false, "Exchange Reports", "6.3");
                // isTrialVersion is true only when Valuestore.gVssEvalType reads Trial after the
                // CheckEval call above.
                if (MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.Trial)
                {
                    isTrialVersion = true;
                }
                else
                {
                    isTrialVersion = false;
                }

                // Unlike the status update above, this Invoke is unconditional, so it needs the
                // form's window handle to exist.
                this.Invoke((MethodInvoker)delegate
                {
                    statusLabel.Text = "Sending E-mail...";
                });

                if (MailSuite.Support.Valuestore.ReportCategory == "lstMailGrowthReport")
                {
                    DataTable dtTransposedTable = TransposeTable(dt);
                    string excelFilePath = GetExportFilePath();
                    string str_path1 = Path.GetDirectoryName(excelFilePath);
                    str_path1 = str_path1.Trim().TrimEnd('\\');

                    // The file goes in the export file's folder and is named
                    // ReportHeader_yyyy-MM-dd-hh-mm-ss.xlsx. hh is the 12-hour clock, so a morning
                    // run and an evening run at the same clock time produce the same name.
                    excelFilePath = str_path1 + "\\" + reportDetails.ReportHeader + "_" + DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss") + ".xlsx";

                    CreateOpenXmlDocumentToExcelExport(dtTransposedTable, excelFilePath);
                    // The zip path shares the folder and base name with the .xlsx and is passed to
                    // SendEmail for the compressed attachment.
                    string str_zip_path = Path.GetDirectoryName(excelFilePath) + "\\" + Path.GetFileNameWithoutExtension(excelFilePath) + ".zip";

                    string status = string.Empty;
                    bool success = emailFile.SendEmail(reportDetails.EmailFrom, reportDetails.EmailTo, reportDetails.EmailSubject, reportDetails.EmailBodyText, reportDetails.EmailAttachmentFormat, reportDetails.SmtpServer, excelFilePath, CompressExport, str_zip_path, ref status, reportDetails.EmailFrom);
                    // The .xlsx and .zip are deleted only after a successful send. When the send
                    // fails, both files stay on disk.
                    if (success)
                    {
                        if (File.Exists(excelFilePath))
                        {
                            File.Delete(excelFilePath);
                        }

                        if (File.Exists(str_zip_path))
                        {
                            File.Delete(str_zip_path);
                        }
                    }
                }
                else
                {
                    emailFile.ExporttoLocal(dt, reportDetails.EmailAttachmentFormat, reportDetails.EmailFrom, reportDetails.EmailTo, reportDetails.EmailSubject, reportDetails.EmailBodyText, reportDetails.EmailAttachmentFormat, reportDetails.SmtpServer, CompressExport, reportDetails.ReportHeader, isTrialVersion);
                }
            }
        }

        /// <summary>
        /// Writes the report table to disk. OverwriteConditions equal to "overwrite" in any letter
        /// case selects overwrite, and any other value selects rename. A null setting makes ToLower
        /// throw, and the catch logs it with nothing exported.
        /// </summary>
        private void ExportReportLocally(DataTable dt)
        {
            try
            {
                ExportExchg exportFile = new ExportExchg();
                OverwriteCondition overwriteCondition = OverwriteCondition.overwrite;

                if (reportDetails.OverwriteConditions.ToLower() == "overwrite")
                {
                    overwriteCondition = OverwriteCondition.overwrite;
                }
                else
                {
                    overwriteCondition = OverwriteCondition.rename;
                }

                bool isTrialVersion = false;

                CheckEval(false, "Exchange Reports", "6.3");
                if (MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.Trial)
                {
                    isTrialVersion = true;
                }
                else
                {
                    isTrialVersion = false;
                }

                // ExportChecked is tested again here, so calling this method with export off only
                // runs the eval check.
                if (reportDetails.ExportChecked)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        statusLabel.Text = "Exporting to local drive...";
                    });
                    // Mail growth reports go to an .xlsx at GetExportFilePath after transposing,
                    // bypassing ExportPath and the overwrite rule used for other reports.
                    if (MailSuite.Support.Valuestore.ReportCategory == "lstMailGrowthReport")
                    {
                        DataTable dtTransposedTable = TransposeTable(dt);
                        string excelFilePath = GetExportFilePath();
                        CreateOpenXmlDocumentToExcelExport(dtTransposedTable, excelFilePath);
                    }
                    else
                    {
                        exportFile.ExporttoLocal(dt, reportDetails.ExportPath, overwriteCondition, reportDetails.ReportHeader, isTrialVersion, "");
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("ExportFile", "btnOk_Click", ex.Message);
            }
        }

        /// <summary>
        /// Swaps rows and columns and returns every value as a string. The first input column
        /// supplies the new column names, and each other input column becomes one output row headed
        /// by its name. For example, columns [Name, Size, Count] with rows (A,10,2) and (B,5,1)
        /// give columns [Name, A, B] and rows (Size,10,5) and (Count,2,1). The input needs at least
        /// one column. Repeated first-column values make Columns.Add throw.
        /// </summary>
        private DataTable TransposeTable(DataTable table)
        {
            DataTable table2 = new DataTable();
            DataColumn column;
            DataRow row;

            column = new DataColumn();
            column.ColumnName = table.Columns[0].ColumnName.ToString();

            table2.Columns.Add(column);

            foreach (DataRow drow in table.Rows)
            {
                string n = drow[0].ToString();
                column = new DataColumn();
                column.ColumnName = n;
                table2.Columns.Add(column);
            }

            // Starts at 1 because column 0 already became the header row of the output.
            for (int count = 1; count <= (table.Columns.Count - 1); count++)
            {
                row = table2.NewRow();
                row[0] = table.Columns[count].ColumnName.ToString();
                for (int j = 0; j <= table.Rows.Count - 1; j++)
                {
                    string rValue = table.Rows[j][count].ToString();
                    // Offset by one because output column 0 holds the source column name.
                    row[j + 1] = rValue;
                }
                table2.Rows.Add(row);
            }
            return table2;
        }
        #endregion

        /// <summary>
        /// Copies each argument into the member of matching meaning, with no checks. Null
        /// collections and filters are stored as given. Several parameter names differ from their
        /// targets, such as AllMbxs to AllMailboxes and AccssDbtype to DBType.
        /// </summary>
        public static void GetParameters(string TntName, string url, string UserNme, string Pwd, string SqlServerNme, string SqlUserNme, string SqlPwd, short SqlAuthen, short AccssDbtype, string AccDbloc,
            string ReptId, string ReptCategory, string ReptName, bool AllMbxs, bool SpecificMbxs, Dictionary<string, string[]> RecipientColl, SearchFilter.SearchFilterCollection ItmSearchFilterCollection,
            Dictionary<short, string[]> dicPrxy, string OthReportTypeValue, DateTime OthStartDate, DateTime OthEndDate, string Tmstmp, string ImpCsvFileName, string ExpCsvFileName,
            string LinsePlnName, string CurntLocation, List<string> lstLinsePlan, Dictionary<int, string[]> dicLicnseplns, bool SendAsPerm, bool FullAccessPerm)
        {
            TenantName = TntName;
            UserName = UserNme;
            Password = Pwd;
            Url = url;

            SqlServerName = SqlServerNme; SqlUserName = SqlUserNme; SqlPassword = SqlPwd; SqlAuthentication = SqlAuthen;

            ReportId = ReptId; ReportCategory = ReptCategory; ReportName = ReptName;

            AllMailboxes = AllMbxs; accessdblocation = AccDbloc;
            DBType = AccssDbtype;

            SpecificMailboxes = SpecificMbxs;
            RecipientCollection = RecipientColl;

            ItemSearchFilterCollection = ItmSearchFilterCollection;
            dicProxy = dicPrxy;

            ReportTypeValue = OthReportTypeValue;
            StartDate = OthStartDate;
            EndDate = OthEndDate;

            Timestamp = Tmstmp;

            ImportedCsvFileName = ImpCsvFileName;
            ExportedCsvFileName = ExpCsvFileName;

            LicensePlanName = LinsePlnName;
            CurrentLocation = CurntLocation;
            lstLicensePlans = lstLinsePlan;
            dicLicenseplans = dicLicnseplns;

            SendAsPermission = SendAsPerm;
            FullAccessPermission = FullAccessPerm;
        }

        /// <summary>
        /// Saves a one-row TaskHistory table with the task name, start and end time and result.
        /// When settings.xml is missing, the file goes under CommonDocuments. Otherwise it goes
        /// under each AppdataFolder Location, in Task
        /// History\ExchgOnlineReporter\{_TaskName}\{taskOwnerId}\TaskHistory.xml. WriteXml replaces
        /// any existing file, so the file holds only the latest run.
        /// </summary>
        private void WriteTaskHistory(string result)
        {
            try
            {
                DataTable dtTask = new DataTable("TaskHistory");
                // NewRow is called before the columns are added, and the values are set by column
                // name only after all four columns exist.
                DataRow drNewRow = dtTask.NewRow();
                dtTask.Columns.Add("TaskName");
                dtTask.Columns.Add("StartTime");
                dtTask.Columns.Add("EndTime");
                dtTask.Columns.Add("TaskResult");
                drNewRow["TaskName"] = _TaskName;
                drNewRow["StartTime"] = startTime;
                drNewRow["EndTime"] = endTime;
                drNewRow["TaskResult"] = result;
                dtTask.Rows.Add(drNewRow);
                dtTask.AcceptChanges();
                string folder = $@"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}\Pelvera\Pelvera Office 365 Management Suite\6x\Config";

                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);

                string settingsPath = $@"{folder}\settings.xml";
                if (!File.Exists(settingsPath))
                {
                    // WriteXml does not create folders, so the write fails unless the task and
                    // owner folders already exist. That error goes to the outer catch.
                    dtTask.WriteXml($@"{Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments)}\Pelvera Office 365 Management Suite\Task History\ExchgOnlineReporter\{_TaskName}\{taskOwnerId}\TaskHistory.xml");
                }
                else
                {
                    XDocument xdoc = XDocument.Load(settingsPath);

                    IEnumerable<XElement> appdataLocation = xdoc.Descendants("AppdataFolder");
                    foreach (XElement node in appdataLocation)
                    {
                        // Each location is tried separately, so a failure at one AppdataFolder is
                        // logged and the remaining locations are still written.
                        try
                        {
                            dtTask.WriteXml($@"{node.Element("Location").Value}\Task History\ExchgOnlineReporter\{_TaskName}\{taskOwnerId}\TaskHistory.xml");
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.ErrorLogPath = logFolder + @"\Log";
                            ActiveErrorLogWriter.WriteToLog("TaskRunnerFOrm", "AppDataFolderRead", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.ErrorLogPath = logFolder + @"\Log";
                ActiveErrorLogWriter.WriteToLog("TaskRunnerForm", "WriteTaskSettings", ex.Message);
            }
        }

    }

}
