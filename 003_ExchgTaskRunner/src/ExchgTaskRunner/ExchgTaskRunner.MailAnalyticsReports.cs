/*
 * Runs a mail analytics report from the form and then exports or emails the result.
 * MailAnalyticsReports copies report details, credentials and SQL settings into form fields and
 * the shared Valuestore. It then either calls DispatchReportByName for MA12 or awaits
 * LoadInputDetailsAsync. That method reloads SQL settings from an XML file, opens the report
 * database and awaits RunReportAsync2 to collect statistics. Response-time summaries then query
 * each filter option's tables into a DataTable, while other reports build one through
 * AnalyticsDisplayTable. Every stage logs exceptions instead of rethrowing them, so a failure ends
 * that stage quietly.
 */
using MailSuite.Support;
using SPOnlineReporter;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Pelvera.Office.Application;
using Pelvera.ReportServices;
using Pelvera.Office.Application.Logging;
using DataBaseType = MailSuite.Support.DBType;

namespace ExchgTaskRunner
{
    public partial class ExchgTaskRunner : Form
    {
        /// <summary>
        /// Entry point for the report: it fills form fields and Valuestore from reportDetails and
        /// the report key fields, so later steps read the same values from either place.
        /// </summary>
        private async Task MailAnalyticsReports()
        {
            try
            {
                UserName = reportDetails.UserName;
                TenantName = reportDetails.TenantName;
                ProfileManager profileManager = new ProfileManager();
                // The password comes from the stored network credential for the user name; if that
                // call throws or returns null, the catch below logs the error and nothing further
                // runs.
                Password = profileManager.GetNetworkCredential(UserName).Password;
                Valuestore.UserName = UserName;
                Valuestore.Password = Password;
                Valuestore.TenantName = TenantName;
                ReportId = reportIdKey;
                ReportCategory = reportCategory;
                ReportName = reportHeader;
                Valuestore.ReportId = ReportId;
                Valuestore.ReportCategory = ReportCategory;
                Valuestore.ReportName = ReportName;
                // The report always runs in specific-mailbox mode here, never all-mailbox.
                AllMailbox = false;
                SpecificMailbox = true;
                // These SQL values are only a starting point; LoadInputDetailsAsync overwrites
                // them with the values read from the XML settings file.
                RecipientCollection = Valuestore.RecipientCollection;
                SqlAthentication = Valuestore.SqlAuthentication;
                SqlServerName = Valuestore.SqlServerName;
                SqlUserName = Valuestore.SqlUserName;
                SqlPassword = Valuestore.SqlPassword;
                DBType = Valuestore.DBType;
                // Six report IDs skip LoadAnalyticsInputs. For example, "MA8" skips it and "MA1"
                // calls it; the comparisons are exact and case-sensitive.
                if (Valuestore.ReportId != "MA8" && Valuestore.ReportId != "MA9" && Valuestore.ReportId != "MA10" && Valuestore.ReportId != "MAS2" && Valuestore.ReportId != "MA11" && Valuestore.ReportId != "MA12")
                {
                    LoadAnalyticsInputs();
                }

                // MA12 goes through DispatchReportByName and never reaches the database load,
                // export or email steps in this file.
                if (Valuestore.ReportId == "MA12")
                {
                    DispatchReportByName();
                }
                else
                {
                    await LoadInputDetailsAsync();
                }
            }
            catch (Exception ex)
            {
                // The log path is set before writing, so the entry lands under the Log subfolder
                // of logFolder.
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "MailAnalyticsReports()", ex.Message);
            }
        }

        

        /// <summary>
        /// Loads SQL settings, opens the report database and awaits data collection. It then builds
        /// the output table for the report type and exports or emails it as reportDetails requests.
        /// </summary>
        private async Task LoadInputDetailsAsync()
        {
            try
            {
                DatabaseSettings databaseSettings = new DatabaseSettings();
                string databackuplocation = ExchgTaskRunner.getLogFOlder();
                // The settings path is the log folder plus the settings folder name, for example
                // "<folder>\Pelvera Office 365 Management Suite Settings\ServerSettings.XML".
                string filename = (string.Format("{0}\\{1}\\{2}.XML", databackuplocation, "Pelvera Office 365 Management Suite Settings", "ServerSettings"));
                // The locals start empty or zero and are filled through ref parameters, so any
                // value the XML reader leaves unset stays empty or zero.
                string _serverName = string.Empty;
                string _userName = string.Empty;
                string _password = string.Empty;
                short _sqlAuthentication = 0;
                short _DBType = 0;
                databaseSettings.GetSqlServerSettingsFromXML(filename, ref _sqlAuthentication, ref _serverName, ref _userName, ref _password, ref _DBType, reportDetails.TenantName);
                SqlAthentication = _sqlAuthentication;
                SqlServerName = _serverName;
                SqlUserName = _userName;
                SqlPassword = _password;
                DBType = _DBType;
                // Valuestore must receive these before RunReportAsync2, because that method opens
                // its connection from Valuestore and not from the form fields.
                Valuestore.SqlAuthentication = SqlAthentication;
                Valuestore.SqlServerName = SqlServerName;
                Valuestore.SqlUserName = SqlUserName;
                Valuestore.SqlPassword = SqlPassword;
                Valuestore.DBType = DBType;
                // Each tenant has its own Access file, for example "<folder>\DB\<tenant>.mdb".
                Valuestore.accessdblocation = String.Format("{0}\\{1}\\{2}.mdb", databackuplocation, "DB", reportDetails.TenantName);
                Valuestore.TenantName = reportDetails.TenantName;
                string strDataBase = Common.GetReportDataBaseName(Valuestore.TenantName, "");
                // If the connection cannot be opened, the method returns without logging,
                // exporting or emailing anything.
                if (!Common.OpenSQLConnection(SqlServerName, SqlUserName, SqlPassword, SqlAthentication, strDataBase, out connection, out oledbconn, out sqliteConn, DBType, "", Valuestore.accessdblocation))
                {
                    return;
                }
                DateTime currentTime = DateTime.Now;
                // The timestamp is stored as a string in the current culture's default date
                // format.
                Valuestore.Timestamp = currentTime.ToString();
                // Data collection is awaited first, so the queries below read whatever it has
                // stored.
                await RunReportAsync2();
                // Four checks match on ReportId and one matches on ReportName; any match takes the
                // response-time summary path.
                if (Valuestore.ReportId == "RespTimeSummary"
                        || Valuestore.ReportName == "Response Time Summary for Mailbox"
                        || Valuestore.ReportId == "ResponseTimeSummaryDistributionGroup"
                        || Valuestore.ReportId == "Response_Time_Shared_Mailbox_Summary"
                        || Valuestore.ReportId == "ResponseTimeformailsfromExternalusers")
                {
                    List<string> objectList = new List<string>();
                    // The distribution-group summary takes its filter options from
                    // AddSummaryOptions and the other summaries from AddMailTypeOptions.
                    if (Valuestore.ReportId == "ResponseTimeSummaryDistributionGroup")
                    {
                        AddSummaryOptions(objectList);
                    }
                    else
                    {
                        AddMailTypeOptions(objectList);
                    }
                    // Last() throws on an empty list; the outer catch then logs it and nothing is
                    // exported or emailed.
                    string lastItem = objectList.Last();
                    Valuestore.RespTimeSmrySendmailpathList = new List<string>();
                    foreach (string filterOption in objectList)
                    {
                        try
                        {
                            // The send-mail flag is set just before the last option runs. Because
                            // Equals compares values, an earlier option with the same text as the
                            // last one also sets it.
                            if (filterOption.Equals(lastItem))
                            {
                                ExchgEmailFile.RespTimeSummarySendMail = true;
                            }
                            // One DataTable serves every table of this option, and Fill appends
                            // rows. With two tables, dT holds both result sets by the time
                            // tableCount reaches 2.
                            DataTable dT = new DataTable();
                            // Each option starts with an empty send-mail path string.
                            Valuestore.RespTimeSmrySendmailPathString = string.Empty;
                            Filtertype = filterOption;
                            TablenameRspTimeSummay = new List<string>();
                            // The table list is rebuilt for each option, so its length can differ
                            // from option to option.
                            AddReportTableNames(TablenameRspTimeSummay, filterOption);
                            int tableCount = 0;
                            foreach (string tablename in TablenameRspTimeSummay)
                            {
                                try
                                {
                                    tableCount++;
                                    string strSqlSelect = string.Empty;
                                    // The query builder works from the static tablename field, so
                                    // it must be set before BuildSelectQuery runs.
                                    ExchgTaskRunner.tablename = string.Empty;
                                    ExchgTaskRunner.tablename = tablename;
                                    // The connection is reopened for every table because each
                                    // branch below closes it after filling.
                                    if (Common.OpenSQLConnection(SqlServerName, SqlUserName, SqlPassword, SqlAthentication, strDataBase, out connection, out oledbconn, out sqliteConn, DBType, "", Valuestore.accessdblocation))
                                    {
                                        BuildSelectQuery(ExchgTaskRunner.tablename, ref strSqlSelect, filterOption);

                                        // Only SQLite and SQL Server are queried. For any other
                                        // DBType, dT stays empty and the export and email steps
                                        // still run with it.
                                        if (Valuestore.DBType == (short)DataBaseType.SQLite)
                                        {
                                            SQLiteDataAdapter daAccess = new SQLiteDataAdapter(new SQLiteCommand(strSqlSelect, sqliteConn) { CommandTimeout = 0 });
                                            daAccess.Fill(dT);
                                            sqliteConn.Close();
                                            daAccess.Dispose();
                                        }
                                        else if (Valuestore.DBType == (short)DataBaseType.MSSQLServer)
                                        {
                                            // For SqlClient, a CommandTimeout of 0 means the
                                            // command waits with no time limit.
                                            System.Data.SqlClient.SqlDataAdapter daSQLAccess = new System.Data.SqlClient.SqlDataAdapter(new System.Data.SqlClient.SqlCommand(strSqlSelect, connection) { CommandTimeout = 0 });
                                            daSQLAccess.Fill(dT);
                                            connection.Close();
                                            daSQLAccess.Dispose();
                                        }
                                    }

                                    if (reportDetails.ExportChecked)
                                    {
                                        if (InvokeRequired)
                                        {
                                            Invoke(new MethodInvoker(() =>
                                            {
                                                statusLabel.Text = "Exporting report data...";
                                                progressBar.Style = ProgressBarStyle.Marquee;
                                            }));
                                        }
                                        else
                                        {
                                            statusLabel.Text = "Exporting report data...";
                                            progressBar.Style = ProgressBarStyle.Marquee;
                                        }
                                        // A one-table option exports after its only table. A
                                        // two-table option exports once, when tableCount is 2 and
                                        // dT holds both tables. With three tables, the export
                                        // happens after the second and the third table's rows are
                                        // never exported.
                                        if (TablenameRspTimeSummay.Count == 1)
                                        {
                                            ExportReportLocally(dT);
                                        }
                                        else if (tableCount == 2)
                                        {
                                            ExportReportLocally(dT);
                                        }
                                    }
                                    // Email follows the same table-count rule as export, so a
                                    // two-table option sends once, after the second table.
                                    if (reportDetails.EmailChecked && (TablenameRspTimeSummay.Count == 1 || tableCount == 2))
                                    {
                                        // Manual and owner delivery can both run for the same
                                        // table. If neither is chosen, the report goes through
                                        // SendReportEmail by default.
                                        if (reportDetails.EmailtoManualChecked || reportDetails.EmailtoOwnerChecked)
                                        {
                                            if (reportDetails.EmailtoManualChecked)
                                            {
                                                SendReportEmail(dT);
                                            }
                                            if (reportDetails.EmailtoOwnerChecked)
                                            {
                                                SendMailToOwner(dT);
                                            }
                                        }
                                        else
                                        {
                                            SendReportEmail(dT);
                                        }
                                    }
                                }
                                catch (Exception exofi)
                                {
                                    // A failure on one table is logged and the loop moves to the
                                    // next table; tableCount has already been incremented, so the
                                    // count rule still advances.
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetAnalyticsInformation - inner", exofi.Message);
                                }
                            }
                        }
                        catch (Exception exip)
                        {
                            // A failure in one filter option is logged and the next option still
                            // runs.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetAnalyticsInformation", exip.Message);
                        }
                    }
                }
                else
                {
                    // Every other report builds its rows through AnalyticsDisplayTable, using the
                    // attachment, recipient, size, date and time filters taken from analytics.
                    AnalyticsDisplayTable analyticsDisplayTable = new AnalyticsDisplayTable();
                    analyticsDisplayTable.lstAttachmentfileDetails = lstAttachmentfileDetails;
                    analyticsDisplayTable.lstRecipientsCollDetails = lstRecipientsDetails;
                    analyticsDisplayTable.strAttchSizeLimits = analytics.AttachmentSize;
                    analyticsDisplayTable.lstAttchFileExtension = analytics.AttachFileExt;
                    analyticsDisplayTable.strVolumeSizeRangeDistribution = analytics.SizeCondition;
                    analyticsDisplayTable.strMailVolumeDateRange = analytics.DateRange;
                    analyticsDisplayTable.strMailVolumeTimeRange = analytics.TimeValue;
                    analyticsDisplayTable.TrafficView = reportDetails.CurrentView;
                    // A null time range is replaced with an empty string before LoadGrid runs.
                    if (analyticsDisplayTable.strMailVolumeTimeRange == null)
                    {
                        analyticsDisplayTable.strMailVolumeTimeRange = string.Empty;
                    }
                    analyticsDisplayTable.DateRangeValue = analytics.DateValue;
                    // If blnIncludeShared holds null, this cast throws. The outer catch then logs
                    // it and the report is neither exported nor emailed.
                    analyticsDisplayTable.blnSharedAnalytic = (bool)analytics.blnIncludeShared;
                    // The view's ToTable().Copy() produces a new table detached from the grid
                    // source, so exporting or emailing it cannot change the grid's data.
                    DataTable dataTable = new DataView(analyticsDisplayTable.LoadGrid()).ToTable().Copy();
                    // This path exports exactly once, with the whole table.
                    if (reportDetails.ExportChecked)
                    {
                        if (InvokeRequired)
                        {
                            Invoke(new MethodInvoker(() =>
                            {
                                statusLabel.Text = "Exporting report data...";
                                progressBar.Style = ProgressBarStyle.Marquee;
                            }));
                        }
                        else
                        {
                            statusLabel.Text = "Exporting report data...";
                            progressBar.Style = ProgressBarStyle.Marquee;
                        }
                        ExportReportLocally(dataTable);
                    }
                    // The same delivery rule as the summary path applies: manual, owner, or both,
                    // with SendReportEmail as the fallback.
                    if (reportDetails.EmailChecked)
                    {
                        if (reportDetails.EmailtoManualChecked || reportDetails.EmailtoOwnerChecked)
                        {
                            if (reportDetails.EmailtoManualChecked)
                            {
                                SendReportEmail(dataTable);
                            }
                            if (reportDetails.EmailtoOwnerChecked)
                            {
                                SendMailToOwner(dataTable);
                            }
                        }
                        else
                        {
                            SendReportEmail(dataTable);
                        }
                    }
                }
            }
            catch (Exception exMA)
            {
                // The log path is set again here so this method's errors also go under
                // logFolder\Log.
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetInformationForTabControl()", exMA.Message);
            }
        }

        /// <summary>
        /// Sets the status UI, opens its own connection from the values held in Valuestore, and
        /// awaits GetMailboxAnalyticsStatistics. If the connection fails, it skips collection
        /// without logging, and the caller still goes on to export.
        /// </summary>
        public async Task RunReportAsync2()
        {
            try
            {
                try
                {
                    // The controls belong to the form's thread, so updates made from another
                    // thread are sent there through Invoke; otherwise they are applied directly.
                    if (InvokeRequired)
                    {
                         Invoke(new MethodInvoker(() =>
                         {
                             statusLabel.Text = "Processing...";
                             progressBar.Style = ProgressBarStyle.Marquee;
                         }));
                    }
                    else
                    {
                        statusLabel.Text = "Processing...";
                        progressBar.Style = ProgressBarStyle.Marquee;
                    }
                    string strDataBase = Common.GetReportDataBaseName(Valuestore.TenantName, "");
                    if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, strDataBase, out connection, out oledbconn, out sqliteConn, Valuestore.DBType, "", Valuestore.accessdblocation))
                    {
                        // Progress is sized only when a recipient collection exists, with Maximum
                        // set to its count, for example 25 recipients giving a maximum of 25.
                        if (Valuestore.RecipientCollection != null)
                        {
                            if (InvokeRequired)
                            {
                                 Invoke(new MethodInvoker(() =>
                                 {
                                     progressBar.Style = ProgressBarStyle.Marquee;
                                     progressBar.Value = 0;
                                     progressBar.Maximum = Valuestore.RecipientCollection.Count;
                                    statusLabel.Text = "Collecting report data...";
                                 }));
                            }
                            else
                            {
                                progressBar.Style = ProgressBarStyle.Marquee;
                                progressBar.Value = 0;
                                progressBar.Maximum = Valuestore.RecipientCollection.Count;
                                statusLabel.Text = "Collecting report data...";
                            }
                        }
                        // The await sits inside the inner try, so exceptions from statistics
                        // collection are logged by the inner catch. The outer catch only sees
                        // exceptions thrown while that logging runs.
                        await GetMailboxAnalyticsStatistics();
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetAllMailItemInfo()", ex.Message);
                }
            }
            catch (Exception exOuter)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetAllAnalyticsInfo()", exOuter.Message);
            }
        }
    }
}
