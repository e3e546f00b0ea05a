/*
 * Report-preparation methods for the form: each copies credentials, report identity and SQL
 * connection settings from the shared Valuestore and form-level fields into the form's own
 * properties, then hands off to GetInfoForTabs. The five category methods follow identical steps
 * and differ only in the method name they log. OtherReport also copies a date range and raises
 * Valuestore.dgridchange around the call. LicenseReport maps a license code to a report identity;
 * for L5 it reloads tenant settings, builds a license matrix table itself and exports or mails it
 * without calling GetInfoForTabs. Each method except LoadTabsInfo catches any exception and logs
 * only its message.
 */
using System;
using System.Data;
using System.Net;
using System.Windows.Forms;
using System.Web;
using System.Data.SQLite;
using System.Threading.Tasks;
using SPOnlineReporter;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;

namespace ExchgTaskRunner
{
    public partial class ExchgTaskRunner:Form
    {

       
        /// <summary>
        /// Prepares a mail item report. The report identity comes from the form fields reportIdKey,
        /// reportCategory and reportHeader and is mirrored into Valuestore, so both the form and
        /// the shared store hold the same id, category and name before GetInfoForTabs runs.
        /// </summary>
        private async Task MailItemReport()
        {
            try
            {
                UserName = Valuestore.UserName;
                Password = Valuestore.Password;
                ReportId = reportIdKey;
                ReportCategory = reportCategory;
                ReportName = reportHeader;
                Valuestore.ReportId = ReportId;
                Valuestore.ReportCategory = ReportCategory;
                Valuestore.ReportName = ReportName;
                // The two scope flags are set as a pair, selecting specific-mailbox mode with the
                // all-mailbox mode off.
                AllMailbox = false;
                SpecificMailbox = true;
                RecipientCollection = Valuestore.RecipientCollection;
                // SQL authentication mode, server, login and database type are copied from
                // Valuestore, so this method uses whatever connection settings were stored there
                // last.
                SqlAthentication = Valuestore.SqlAuthentication;
                SqlServerName = Valuestore.SqlServerName;
                SqlUserName = Valuestore.SqlUserName;
                SqlPassword = Valuestore.SqlPassword;
                DBType = Valuestore.DBType;
                // Because the call is awaited inside the try, an exception thrown by
                // GetInfoForTabs reaches the catch below instead of escaping unobserved.
                await GetInfoForTabs();
            }
            catch (Exception ex)
            {
                // The path is set on the shared writer immediately before each write, so the entry
                // goes to logFolder\Log whatever path the writer held before. Only ex.Message is
                // recorded, without a stack trace.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + @"\Log";
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "MailItemReport", ex.Message);
            }
        }

        /// <summary>
        /// Same steps as MailItemReport for a mail user report; only the name written to the log
        /// differs.
        /// </summary>
        private async Task MailUserReport()
        {
            try
            {
                UserName = Valuestore.UserName;
                Password = Valuestore.Password;
                ReportId = reportIdKey;
                ReportCategory = reportCategory;
                ReportName = reportHeader;
                Valuestore.ReportId = ReportId;
                Valuestore.ReportCategory = ReportCategory;
                Valuestore.ReportName = ReportName;
                AllMailbox = false;
                SpecificMailbox = true;
                RecipientCollection = Valuestore.RecipientCollection;
                SqlAthentication = Valuestore.SqlAuthentication;
                SqlServerName = Valuestore.SqlServerName;
                SqlUserName = Valuestore.SqlUserName;
                SqlPassword = Valuestore.SqlPassword;
                DBType = Valuestore.DBType;
                await GetInfoForTabs();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + @"\Log";
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "MailUserReport", ex.Message);
            }
        }

        /// <summary>
        /// Same steps as MailItemReport for a distribution group report; only the logged method
        /// name differs.
        /// </summary>
        private async Task DistributionGroupReport()
        {
            try
            {
                UserName = Valuestore.UserName;
                Password = Valuestore.Password;
                ReportId = reportIdKey;
                ReportCategory = reportCategory;
                ReportName = reportHeader;
                Valuestore.ReportId = ReportId;
                Valuestore.ReportCategory = ReportCategory;
                Valuestore.ReportName = ReportName;
                AllMailbox = false;
                SpecificMailbox = true;
                RecipientCollection = Valuestore.RecipientCollection;
                SqlAthentication = Valuestore.SqlAuthentication;
                SqlServerName = Valuestore.SqlServerName;
                SqlUserName = Valuestore.SqlUserName;
                SqlPassword = Valuestore.SqlPassword;
                DBType = Valuestore.DBType;
                await GetInfoForTabs();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + @"\Log";
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "DistributionGroupReport", ex.Message);
            }
        }

        /// <summary>
        /// Same steps as MailItemReport for a mail contact report; only the logged method name
        /// differs.
        /// </summary>
        private async Task MailContactReport()
        {
            try
            {
                UserName = Valuestore.UserName;
                Password = Valuestore.Password;
                ReportId = reportIdKey;
                ReportCategory = reportCategory;
                ReportName = reportHeader;
                Valuestore.ReportId = ReportId;
                Valuestore.ReportCategory = ReportCategory;
                Valuestore.ReportName = ReportName;
                AllMailbox = false;
                SpecificMailbox = true;
                RecipientCollection = Valuestore.RecipientCollection;
                SqlAthentication = Valuestore.SqlAuthentication;
                SqlServerName = Valuestore.SqlServerName;
                SqlUserName = Valuestore.SqlUserName;
                SqlPassword = Valuestore.SqlPassword;
                DBType = Valuestore.DBType;
                await GetInfoForTabs();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + @"\Log";
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "MailContactReport", ex.Message);
            }
        }

        /// <summary>
        /// Same steps as MailItemReport for a public folder report; only the logged method name
        /// differs.
        /// </summary>
        private async Task PublicFolderReport()
        {
            try
            {
                UserName = Valuestore.UserName;
                Password = Valuestore.Password;
                ReportId = reportIdKey;
                ReportCategory = reportCategory;
                ReportName = reportHeader;
                Valuestore.ReportId = ReportId;
                Valuestore.ReportCategory = ReportCategory;
                Valuestore.ReportName = ReportName;
                AllMailbox = false;
                SpecificMailbox = true;
                RecipientCollection = Valuestore.RecipientCollection;
                SqlAthentication = Valuestore.SqlAuthentication;
                SqlServerName = Valuestore.SqlServerName;
                SqlUserName = Valuestore.SqlUserName;
                SqlPassword = Valuestore.SqlPassword;
                DBType = Valuestore.DBType;
                await GetInfoForTabs();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + @"\Log";
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "PublicFolderReport", ex.Message);
            }
        }

        /// <summary>
        /// Prepares a report from the other category. Unlike the category methods above, it also
        /// copies the date range and sets Valuestore.dgridchange for the duration of the
        /// GetInfoForTabs call.
        /// </summary>
        private async Task OtherReport()
        {
            try
            {
                // The flag is raised before any field is copied, so it is already true while
                // GetInfoForTabs runs.
                Valuestore.dgridchange = true;
                UserName = Valuestore.UserName;
                Password = Valuestore.Password;
                ReportId = reportIdKey;
                ReportCategory = reportCategory;
                ReportName = reportHeader;
                AllMailbox = false;
                SpecificMailbox = true;
                RecipientCollection = Valuestore.RecipientCollection;
                Valuestore.ReportId = ReportId;
                Valuestore.ReportCategory = ReportCategory;
                Valuestore.ReportName = ReportName;
                SqlAthentication = Valuestore.SqlAuthentication;
                SqlServerName = Valuestore.SqlServerName;
                SqlUserName = Valuestore.SqlUserName;
                SqlPassword = Valuestore.SqlPassword;
                DBType = Valuestore.DBType;
                // Only this method copies StartDate and EndDate from reportDetails; the other
                // reports leave them at their previous values.
                StartDate = reportDetails.StartDate;
                EndDate = reportDetails.EndDate;
                await GetInfoForTabs();
                // Reached only when GetInfoForTabs completes; if an exception is thrown, the catch
                // does not reset the flag, and it stays true.
                Valuestore.dgridchange = false;
            }
            catch (Exception ex)
            {

                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + @"\Log";
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "OtherReport", ex.Message);
            }
        }

        /// <summary>
        /// ReportValue codes come in pairs that map to one report. For example, "LI2" or "LI6" sets
        /// ReportId "L2" with the name "License type by users". A code matching no branch leaves
        /// ReportId, ReportCategory and ReportName at whatever values they already held.
        /// </summary>
        private async Task LicenseReport(string ReportValue)
        {
            try
            {
                UserName = Valuestore.UserName;
                Password = Valuestore.Password;
                if (ReportValue == "LI1" || ReportValue == "LI5")
                {
                    ReportId = "L1"; ReportCategory = "License"; ReportName = "Organization License";
                    Valuestore.ReportId = "L1"; Valuestore.ReportCategory = "License"; Valuestore.ReportName = "Organization License";
                }
                else if (ReportValue == "LI2" || ReportValue == "LI6")
                {
                    ReportId = "L2"; ReportCategory = "License"; ReportName = "License type by users";
                    Valuestore.ReportId = "L2"; Valuestore.ReportCategory = "License"; Valuestore.ReportName = "License type by users";
                }
                else if (ReportValue == "LI3" || ReportValue == "LI7")
                {
                    ReportId = "L3"; ReportCategory = "License"; ReportName = "Users by license type";
                    Valuestore.ReportId = "L3"; Valuestore.ReportCategory = "License"; Valuestore.ReportName = "Users by license type";
                }
                else if (ReportValue == "LI4" || ReportValue == "LI8")
                {
                    ReportId = "L4"; ReportCategory = "License"; ReportName = "License count by license type";
                    Valuestore.ReportId = "L4"; Valuestore.ReportCategory = "License"; Valuestore.ReportName = "License count by license type";
                }
                else if (ReportValue == "LI9" || ReportValue == "LI10")
                {
                    ReportId = "L5"; ReportCategory = "License"; ReportName = "License count by license type";
                    Valuestore.ReportId = "L5"; Valuestore.ReportCategory = "License"; Valuestore.ReportName = "License type by Users (Matrix Format)";
                }
                else if (ReportValue == "LI11" || ReportValue == "LI12")
                {
                    ReportId = "L11"; ReportCategory = "License"; ReportName = "License count by Groups – Summary";
                    Valuestore.ReportId = "L11"; Valuestore.ReportCategory = "License"; Valuestore.ReportName = "License count by Groups – Summary";
                }

                SqlAthentication = Valuestore.SqlAuthentication;
                SqlServerName = Valuestore.SqlServerName;
                SqlUserName = Valuestore.SqlUserName;
                SqlPassword = Valuestore.SqlPassword;
                DBType = Valuestore.DBType;
                // Because ReportId is a field, an unmatched code makes this test depend on the
                // previous report's id. Every id other than L5 goes through GetInfoForTabs; L5 is
                // built and delivered directly below.
                if (ReportId != "L5") 
                {
                    await GetInfoForTabs();
                }
                else
                {
                    DatabaseSettings tnrname = new DatabaseSettings();
                    // The settings file is {folder}\Pelvera Office 365 Management Suite
                    // Settings\ServerSettings.XML, where {folder} comes from getLogFOlder.
                    string tanentXMLPath = getLogFOlder();
                    string path = string.Format(@"{0}\{1}\{2}.XML", tanentXMLPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                    // These locals are initialised because C# requires ref arguments to be
                    // definitely assigned before the call.
                    String servername = String.Empty;
                    String username = String.Empty;
                    String password = String.Empty;
                    short authentication = 0;
                    short dbTyp = 0;
                    // Reads the SQL settings for reportDetails.TenantName from the XML file into
                    // the ref locals.
                    tnrname.GetSqlServerSettingsFromXML(path, ref authentication, ref servername, ref username, ref password, ref dbTyp, reportDetails.TenantName);
                    // The XML values replace the ones copied from Valuestore just above and are
                    // then written back to Valuestore, so later readers of the store see this
                    // tenant's settings.
                    SqlAthentication = authentication;
                    SqlServerName = servername;
                    SqlUserName = username;
                    SqlPassword = password;
                    DBType = dbTyp;
                    Valuestore.SqlAuthentication = SqlAthentication;
                    Valuestore.SqlServerName = SqlServerName;
                    Valuestore.SqlUserName = SqlUserName;
                    Valuestore.SqlPassword = SqlPassword;
                    Valuestore.DBType = DBType;
                    // Both database paths are keyed by tenant name. For tenant "T1" they become
                    // {folder}\DB\T1.mdb and {folder}\DB\T1.sqlite.
                    Valuestore.accessdblocation = string.Format(@"{0}\{1}\{2}.mdb", tanentXMLPath, "DB", reportDetails.TenantName);
                    Valuestore.SqliteDbLocation = string.Format(@"{0}\{1}\{2}.sqlite", tanentXMLPath, "DB", reportDetails.TenantName);
                    Valuestore.TenantName = reportDetails.TenantName;
                    // The account used here is reportDetails.UserName, not the Valuestore user
                    // copied at the start of the method.
                    UserName = reportDetails.UserName;
                    ProfileManager Prm = new ProfileManager();
                    ICredentials Crdl = Prm.GetNetworkCredential(reportDetails.UserName);
                    // The explicit cast throws InvalidCastException if the credential is not a
                    // NetworkCredential, and a null credential fails on .Password. Either failure
                    // lands in the catch and is logged.
                    Password = ((System.Net.NetworkCredential)(Crdl)).Password;
                    Valuestore.UserName = UserName;
                    Valuestore.Password = Password;
                    LicenseMatrix lic = new LicenseMatrix();
                    // The table is built synchronously on the current thread before any export or
                    // mail step.
                    DataTable dt = lic.LicenseMatrixTableCreate(reportDetails.TenantName, reportDetails.UserName);
                    if (reportDetails.ExportChecked)
                    {
                        // Controls may only be touched on the thread that created them. From
                        // another thread, the status update is marshalled through Invoke to
                        // ShowExportingStatus; otherwise the label and marquee style are set
                        // directly.
                        if (InvokeRequired)
                        {
                            Invoke(new MethodInvoker(ShowExportingStatus));
                        }
                        else
                        {
                            statusLabel.Text = "Exporting report data...";
                            progressBar.Style = ProgressBarStyle.Marquee;
                        }
                        // Export and email are independent checks on the same table: both can run,
                        // and export always comes first.
                        ExportReportLocally(dt);
                    }
                    if (reportDetails.EmailChecked)
                    {
                        // Same thread check as the export branch, using ShowMailingStatus when
                        // marshalling is needed.
                        if (InvokeRequired)
                        {
                            Invoke(new MethodInvoker(ShowMailingStatus));
                        }
                        else
                        {
                            statusLabel.Text = "Mailing report data...";
                            progressBar.Style = ProgressBarStyle.Marquee;
                        }
                        SendReportEmail(dt);
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + @"\Log";
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "LicenseReport", ex.Message);
            }
        }

        /// <summary>
        /// Unlike the report methods, this has no try/catch, so an exception from GetInfoForTabs
        /// propagates to the caller.
        /// </summary>
        private async Task LoadTabsInfo()
        {
            await GetInfoForTabs();
        }

    }
}
