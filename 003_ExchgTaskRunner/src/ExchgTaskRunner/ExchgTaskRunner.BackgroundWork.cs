/*
 * Runs one background report job for the form, chosen by report category, and then signals
 * completion on the UI thread. It also declares small nested classes that hold report inputs and
 * results. The setup methods copy the account, the report identity and the SQL settings between
 * reportDetails, the form's fields and the shared MailSuite.Support.Valuestore. Each one finishes
 * these copies before it awaits the method that builds the report. Most setup methods catch and
 * log their own errors, so the dispatcher sees a normal finish even when one of them fails.
 */
using System;

using System.Collections.Generic;

using System.Threading.Tasks;

using System.Windows.Forms;

namespace ExchgTaskRunner
{
    public partial class ExchgTaskRunner : Form
    {
        public partial class MailAnalytics
        {
            /// <summary>
            /// These are plain auto-properties with no validation. The size values, the condition
            /// and the attachment size are kept as strings, so any conversion to numbers happens
            /// wherever they are read.
            /// </summary>
            public List<string> BodyText { get; set; }
            public string SizeValues { get; set; }
            public bool blnIncludeShared { get; set; }
            public string SizeCondition { get; set; }
            public string AttachmentSize { get; set; }
            public List<string> AttachFileExt { get; set; }

        }
        public class AnalyticsChartReport
        {
            public string DateRange { get; set; }
            /// <summary>
            /// This holds raw bytes. Nothing in this class ties their length or layout to
            /// DateRange.
            /// </summary>
            public byte[] TotalValues { get; set; }

        }
        public class RecipientsName
        {
            public RecipientsName() { }
            /// <summary>
            /// Fills every property except Tag, which stays null until it is set on its own. The
            /// parameterless constructor leaves all five properties null.
            /// </summary>
            public RecipientsName(string strreciptype, string strcondition, string strrecipname,string strimage)
            {
                this.RecipientType = strreciptype;
                this.Condition = strcondition;
                this.RecipientName = strrecipname;
                this.AtchDelImage = strimage;
               

            }
            /// <summary>
            /// Neither constructor sets Tag.
            /// </summary>
            public string Tag { get; set; }
            public string RecipientType { get; set; }
            public string Condition { get; set; }
            public string RecipientName { get; set; }

            public string AtchDelImage { get; set; }
        }
        public class MailsNwHrsInputs
        {

            /// <summary>
            /// These are public fields rather than properties. Each one starts as an empty list, so
            /// callers can add to it or enumerate it without a null check unless the field is
            /// replaced with null.
            /// </summary>
            public List<DateTime> selectedholidaysDate = new List<DateTime>();
            public List<string> ListofselectedWeeklyDays = new List<string>();
            public List<string> Timerange = new List<string>();

        }
        public class ResourceMailbox
        {

            /// <summary>
            /// Every date value here is a plain string. FromDateandToDate sits alongside FromDate
            /// and ToDate, and nothing in this class keeps them consistent.
            /// </summary>
            public string Daterange { get; set; }
            public string summarizetime { get; set; }
            public string FromDateandToDate { get; set; }
            public string CalEventType { get; set; }

            public string FromDate { get; set; }
            public string ToDate { get; set; }

        }
        /// <summary>
        /// Runs the report chosen by the report category and then calls OnTaskCompleted on the UI
        /// thread. An exception is logged and the run completes as terminated, so the form still
        /// closes and writes its history. A category matching no case runs nothing, yet still completes.
        /// </summary>
        private async Task bgworker_DoWork(object sender, EventArgs e)
        {
            try
            {
                // Case labels are exact, case-sensitive string matches, so a category of "dlp"
                // would match none of them and nothing would run.
                switch (reportDetails.ReportCategory)
                {
                    case "Dashboard":
                    case "DIGActivity":
                    case "DLP":
                        LoadSettings();
                        break;
                    case "ConvRep":

                        // Only these four response-time reports run through MailAnalyticsReports. Every
                        // other ConvRep report name falls through to LoadSettings.
                        if (reportDetails.ReportName == "Resp_Time_Summary" || reportDetails.ReportName == "ResponseTimeSummaryDistributionGroup" || reportDetails.ReportName == "Response_Time_Shared_Mailbox_Summary" || reportDetails.ReportName == "ResponseTimeformailsfromExternalusers")
                        {
                            await MailAnalyticsReports();
                        }
                        else
                        {
                            LoadSettings();
                        }
                        break;
                    case "mailbox1":
                        // The mailbox1 category hands the original sender and event args on to
                        // tabsbgworker_DoWork.
                        await tabsbgworker_DoWork(sender, e);
                        break;
                    case "mailitem1":
                        // MI12 and MI13 need their extra mail item inputs gathered before
                        // MailItemReport runs, so this call must stay ahead of it.
                        if (ExchgTaskRunner.ReportId == "MI12" || ExchgTaskRunner.ReportId == "MI13")
                        {
                            // GetMailItemInputDetails2 is synchronous and is not wrapped in its
                            // own handler here, so an exception from it goes to the catch below
                            // and MailItemReport is skipped.
                            GetMailItemInputDetails2();
                        }
                        await MailItemReport();
                        break;
                    case "groups1":
                        await DistributionGroupReport();
                        break;
                    case "publicfolders1":
                        await PublicFolderReport();
                        break;
                    case "contacts1":
                        await MailContactReport();
                        break;
                    case "users1":
                        await MailUserReport();
                        break;
                    case "license1":
                    case "license2":
                        // Both license categories share one method and pass the report name, so
                        // the name decides what LicenseReport produces.
                        await LicenseReport(reportDetails.ReportName);
                        break;
                    case "mailboxstats1":
                        await OtherReport();
                        break;
                    case "SecurityImpactReport":
                        await MailboxConnectionCheck();
                        break;
                    // These mail volume, size, attachment, growth and resource mailbox categories
                    // share MailAnalyticsReports with the ConvRep response-time reports.
                    case "lstMailVolumeReport":
                    case "lstMailSizeReport":
                    case "lstMailAttachmentReports":
                    case "lstMailGrowthReport":
                    case "ResMBReports":

                        await MailAnalyticsReports();
                        break;
                    case "OneDrive":
                        await ExecuteTaskAsync();
                        break;

                }
                // OnTaskCompleted runs on the form's thread. After the awaits above, the code may
                // be on a thread-pool thread, so Invoke marshals the call over and blocks until it
                // returns.
                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        OnTaskCompleted();
                    });
                }
                else
                {
                    OnTaskCompleted();
                }
            }
            catch (Exception ex)
            {

                // Only the exception message is recorded, under a fixed source and method name.
                // Errors caught inside MailboxConnectionCheck, ExecuteTaskAsync and
                // tabsbgworker_DoWork never reach this handler, so those runs complete with
                // taskCancelled left unset.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgtaskrunner", "bgworker_dowork", ex.Message);
                taskCancelled = true;
                if (this.InvokeRequired)
                    this.Invoke((MethodInvoker)OnTaskCompleted);
                else
                    OnTaskCompleted();
            }
        }
        /// <summary>
        /// Copies the credentials, report identity and database settings into both this form and
        /// the shared Valuestore, then calls GetInfoForTabs. It is scoped to all mailboxes with no
        /// recipient list.
        /// </summary>
        public async Task MailboxConnectionCheck()
        {
            try
            {
             
                UserName = reportDetails.UserName;
                TenantName = reportDetails.TenantName;
                SPOnlineReporter.ProfileManager profilemanager = new SPOnlineReporter.ProfileManager();
                // The password is not taken from reportDetails. It comes from the stored network
                // credential that the profile manager returns for this user name.
                Password = profilemanager.GetNetworkCredential(UserName).Password;
                MailSuite.Support.Valuestore.UserName = UserName;
                MailSuite.Support.Valuestore.Password = Password;
                MailSuite.Support.Valuestore.TenantName = TenantName;
                ReportId = reportIdKey;
                ReportCategory = reportCategory;
                ReportName = reportHeader;
                // The Valuestore copies must be set before GetInfoForTabs, since later calls read the
                // account and report identity from there.
                MailSuite.Support.Valuestore.ReportId = ReportId;
                MailSuite.Support.Valuestore.ReportCategory = ReportCategory;
                MailSuite.Support.Valuestore.ReportName = ReportName;
                AllMailbox = true;
                SpecificMailbox = false;
                RecipientCollection = null;
                // The SQL connection settings flow in the other direction: they are read from the
                // Valuestore into this form's fields, so the Valuestore must already hold them.
                SqlAthentication = MailSuite.Support.Valuestore.SqlAuthentication;
                SqlServerName = MailSuite.Support.Valuestore.SqlServerName;
                SqlUserName = MailSuite.Support.Valuestore.SqlUserName;
                SqlPassword = MailSuite.Support.Valuestore.SqlPassword;
                DBType = MailSuite.Support.Valuestore.DBType;
                await GetInfoForTabs();
            }
            catch (Exception ex)
            {
                // The error is logged under the name MailboxAccessReport and then swallowed. The
                // caller carries on and completes the run as if it had succeeded.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "MailboxAccessReport", ex.Message);
            }
        }

        /// <summary>
        /// Does the same credential, identity and SQL setup as MailboxConnectionCheck, but leaves
        /// AllMailbox, SpecificMailbox and RecipientCollection unchanged. It then calls
        /// FinishTaskAsync to pick the OneDrive report.
        /// </summary>
        private async Task ExecuteTaskAsync()
        {
            try
            {
               


                UserName = reportDetails.UserName;
                TenantName = reportDetails.TenantName;

                SPOnlineReporter.ProfileManager profilemanager = new SPOnlineReporter.ProfileManager();
                Password = profilemanager.GetNetworkCredential(UserName).Password;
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
                // FinishTaskAsync reads the user name and password back from the Valuestore, so
                // every Valuestore assignment above has to come before this call.
                await FinishTaskAsync();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "onedrivereport", ex.Message);
            }
        }
        /// <summary>
        /// Chooses the OneDrive enumeration by exact report name. Any name other than OneD1, OneD2
        /// or OneD3 does nothing and returns normally. It passes credentials from the Valuestore
        /// rather than from this form's fields, so they must already be set there, as
        /// ExecuteTaskAsync does. Failures are logged and swallowed.
        /// </summary>
        public async Task FinishTaskAsync()
        {
            try
            {
                switch (reportDetails.ReportName)
                {
                    case "OneD2":
                        // Each branch passes the whole reportDetails along with the credentials.
                        // The handler therefore gets the report settings from that object rather
                        // than from the form's fields.
                        await reportHandler.EnumerateOneDriveStorage(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, reportDetails);
                        break;
                    case "OneD3":
                        await reportHandler.EnumerateTopOneDriveUsers(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, reportDetails);
                        break;
                    case "OneD1":
                        await reportHandler.EnumerateInActiveOneDriveUsers(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, reportDetails);
                        break;
                }

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "OneDriveSummary", ex.Message);
            }


        }

        /// <summary>
        /// Scopes the report to specific mailboxes taken from the Valuestore's RecipientCollection.
        /// Unlike the other setup methods, it reads UserName and Password from the Valuestore
        /// instead of reportDetails and the profile manager. It does not set TenantName, so both
        /// the credentials and the tenant must already be in place before this runs.
        /// </summary>
        private async Task tabsbgworker_DoWork(object sender, EventArgs e)
        {
            try
            {


                UserName = MailSuite.Support.Valuestore.UserName;
                Password = MailSuite.Support.Valuestore.Password;
                ReportId = reportIdKey;
                ReportCategory = reportCategory;
                ReportName = reportHeader;
                MailSuite.Support.Valuestore.ReportId = ReportId;
                MailSuite.Support.Valuestore.ReportCategory = ReportCategory;
                MailSuite.Support.Valuestore.ReportName = ReportName;
                AllMailbox = false;
                SpecificMailbox = true;
                // The recipient list is copied as a reference from the Valuestore. GetInfoForTabs
                // then uses whatever collection is stored there at this moment.
                RecipientCollection = MailSuite.Support.Valuestore.RecipientCollection;
                SqlAthentication = MailSuite.Support.Valuestore.SqlAuthentication;
                SqlServerName = MailSuite.Support.Valuestore.SqlServerName;
                SqlUserName = MailSuite.Support.Valuestore.SqlUserName;
                SqlPassword = MailSuite.Support.Valuestore.SqlPassword;
                DBType = MailSuite.Support.Valuestore.DBType;
                await GetInfoForTabs();
            }
            catch (Exception ex)
            {

                // Sets the shared log writer's folder before writing, so this entry and any later
                // entries from that writer go under logFolder plus a Log subfolder. For example, a
                // logFolder of Reports gives Reports\Log.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogPath = this.logFolder + "\\" + "Log";
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "MailBoxReport", ex.Message);
            }
        }
    }
}
