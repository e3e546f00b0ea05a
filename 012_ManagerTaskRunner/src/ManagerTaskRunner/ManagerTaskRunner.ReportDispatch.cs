/*
 * Runs one background report task chosen by XML settings and then closes the runner form. Each
 * task copies the user name and tenant from XML, reads the password from the stored profile, and
 * writes these plus the report identity and SQL settings into both the form's fields and
 * Valuestore. GetTabInfo and LicenseReport then await GetInfoForTabs. The one exception is license
 * report L5, which builds a license matrix and exports and/or mails it directly. Both helpers
 * catch every exception themselves, so a failure inside them still lets bgWorker_DoWork close the
 * form.
 */
using ExchgTaskRunner;
using MailSuite.Support;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using SPOnlineReporter;
using System;
using System.ComponentModel;
using System.Data;
using System.Management.Automation;
using System.Threading.Tasks;
using System.Windows.Forms;
using NormeBex;
using Pelvera.Office.Application.Logging;

namespace ManagerTaskRunner
{
    public partial class ManagerTaskRunner : System.Windows.Forms.Form
    {
        /// <summary>
        /// Runs the task chosen by XML.ReportCategory and then closes the runner window. An
        /// unmatched category does no work but still closes the form. Any exception is only logged,
        /// and in that case the form is not closed here.
        /// </summary>
        async Task bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                switch (XML.ReportCategory)
                {
                    case "Dashboard":
                        ProcessDashboardJsonData();
                        break;
                    // Both license categories take the same path; LicenseReport tells the
                    // reports apart by ReportName.
                    case "license1":
                    case "license2":
                        await LicenseReport(XML.ReportName);
                        break;
                    case "SecurityImpactReport":
                        await GetTabInfo();
                        break;
                }
                // Close has to run on the form's UI thread. When this method continues on another
                // thread, the call is marshalled through Invoke; otherwise the form is closed
                // directly.
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(delegate { this.Close(); }));
                }
                else
                {
                    this.Close();
                }
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("managertaskrunner", "bgworker_dowork", ex.Message); }
        }
        async Task GetTabInfo()
        {
            try
            {
                // The credentials are stored in both the form's fields and Valuestore, so both
                // carry the same values afterwards.
                UserName = XML.UserName;
                TenantName = XML.TenantName;
                ProfileManager objProfManager = new ProfileManager();
                // The password is read from the stored profile for UserName and is never taken
                // from XML.
                Password = objProfManager.GetNetworkCredential(UserName).Password;
                Valuestore.UserName = UserName;
                Valuestore.Password = Password;
                Valuestore.TenantName = TenantName;
                // The report identity comes from the task fields here rather than from
                // XML.ReportName, unlike in LicenseReport.
                ReportId = taskReportId;
                ReportCategory = taskReportCategory;
                ReportName = taskReportName;
                Valuestore.ReportId = ReportId;
                Valuestore.ReportCategory = ReportCategory;
                Valuestore.ReportName = ReportName;

                // Only these four report ids take their destination URL and user name from XML.
                // Valuestore.UserName is replaced by XML.DestWndUserName. The password is still
                // read from the profile of UserName, which is the XML.UserName value.
                if (ReportId == "MOD1" || ReportId == "MODF1" || ReportId == "MSAP1" || ReportId == "MODAP1")
                {
                    Valuestore.PersonalURL = XML.DestinationUrl;
                    Valuestore.UserName = XML.DestWndUserName;
                    Valuestore.Password = new ProfileManager().GetNetworkCredential(UserName).Password;
                    Valuestore.TenantName = XML.TenantName;

                    // Any value other than true sets Onedrivefiles to false. The flag is therefore
                    // reset on every run of these reports and never keeps an earlier value.
                    if (XML.ODFilesChecked == true)
                        Valuestore.Onedrivefiles = true;
                    else
                        Valuestore.Onedrivefiles = false;
                }

                // This path always reports on all mailboxes. It clears the recipient selection so
                // that no specific recipients are kept.
                AllMailbox = true;
                SpecificMailbox = false;

                Valuestore.AllMailbox = AllMailbox;
                Valuestore.SpecificMailbox = SpecificMailbox;
                RecipientCollection = null;


                // The SQL connection settings are copied from Valuestore into the form's fields
                // before GetInfoForTabs is awaited.
                SqlAthentication = Valuestore.SqlAuthentication;
                SqlServerName = Valuestore.SqlServerName;
                SqlUserName = Valuestore.SqlUserName;
                SqlPassword = Valuestore.SqlPassword;
                DBType = Valuestore.DBType;
                await GetInfoForTabs();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Maps the incoming report value to an internal license report and then runs it. Each id
        /// is reached from two values, for example LI9 or LI10 both give L5. A value outside the
        /// listed pairs assigns nothing, so ReportId, ReportCategory and ReportName keep whatever
        /// the fields held before the call.
        /// </summary>
        async Task LicenseReport(string ReportValue)
        {
            try
            {
                UserName = XML.UserName;
                TenantName = XML.TenantName;
                ProfileManager objProfManager = new ProfileManager();
                // As in GetTabInfo, the password comes from the stored profile of XML.UserName.
                Password = objProfManager.GetNetworkCredential(UserName).Password;
                Valuestore.UserName = UserName;
                Valuestore.Password = Password;
                Valuestore.TenantName = TenantName;
                if (ReportValue == "LI1"|| ReportValue == "LI5")
                {
                    ReportId = "L1";
                    ReportCategory = "License";
                    ReportName = "Organization License";
                    Valuestore.ReportId = "L1";
                    Valuestore.ReportCategory = "License";
                    Valuestore.ReportName = "Organization License";
                }
                else if (ReportValue == "LI2" || ReportValue == "LI6")
                {
                    ReportId = "L2";
                    ReportCategory = "License";
                    ReportName = "License type by users";
                    Valuestore.ReportId = "L2";
                    Valuestore.ReportCategory = "License";
                    Valuestore.ReportName = "License type by users";
                }
                else if (ReportValue == "LI3" || ReportValue == "LI7")
                {
                    ReportId = "L3";
                    ReportCategory = "License";
                    ReportName = "Users by license type";
                    Valuestore.ReportId = "L3";
                    Valuestore.ReportCategory = "License";
                    Valuestore.ReportName = "Users by license type";
                }
                else if (ReportValue == "LI4" || ReportValue == "LI8")
                {
                    ReportId = "L4";
                    ReportCategory = "License";
                    ReportName = "License count by license type";
                    Valuestore.ReportId = "L4";
                    Valuestore.ReportCategory = "License";
                    Valuestore.ReportName = "License count by license type";
                }
                else if (ReportValue == "LI9" || ReportValue == "LI10")
                {
                    ReportId = "L5";
                    ReportCategory = "License";
                    ReportName = "License type by Users (Matrix Format)";
                    Valuestore.ReportId = "L5";
                    Valuestore.ReportCategory = "License";
                    Valuestore.ReportName = "License type by Users (Matrix Format)";
                }
                else if (ReportValue == "LI11" || ReportValue == "LI12")
                {
                    ReportId = "L11";
                    ReportCategory = "License";
                    ReportName = "License count by Groups – Summary";
                    Valuestore.ReportId = "L11";
                    Valuestore.ReportCategory = "License";
                    Valuestore.ReportName = "License count by Groups – Summary";
                }
                // The SQL settings are copied regardless of which report was matched.
                SqlAthentication = Valuestore.SqlAuthentication;
                SqlServerName = Valuestore.SqlServerName;
                SqlUserName = Valuestore.SqlUserName;
                SqlPassword = Valuestore.SqlPassword;
                DBType = Valuestore.DBType;
                // L5 is the matrix report and skips GetInfoForTabs. Every other id, including a
                // ReportId left over when no value matched, goes through GetInfoForTabs.
                if (ReportId != "L5")
                {
                    await GetInfoForTabs();
                }
                else
                {
                    // The matrix is built once from XML's tenant and user name and shared by
                    // export and email. Both steps can run in one call, export first; if neither
                    // option is checked the table is built and discarded.
                    DataTable LicenseMatrix = new LicenseMatrix().LicenseMatrixTableCreate(XML.TenantName, XML.UserName);
                    if (XML.ExportChecked)
                    {
                        // The label and progress bar belong to the UI thread. They are updated
                        // through Invoke when this code is running elsewhere, and the bar switches
                        // to marquee because the step has no measurable progress.
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new MethodInvoker(delegate { lblHeader.Text = "Exporting report data..."; pbarExport.Style = ProgressBarStyle.Marquee; }));
                        }
                        else
                        {
                            lblHeader.Text = "Exporting report data...";
                            pbarExport.Style = ProgressBarStyle.Marquee;
                        }
                        ExportinLicenseMatrix(LicenseMatrix);
                    }
                    if (XML.EmailChecked)
                    {
                        // The same UI-thread handling is repeated before mailing, so the header
                        // shows which of the two steps is running.
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new MethodInvoker(delegate { lblHeader.Text = "Mailing report data..."; pbarExport.Style = ProgressBarStyle.Marquee; }));
                        }
                        else
                        {
                            lblHeader.Text = "Mailing report data...";
                            pbarExport.Style = ProgressBarStyle.Marquee;
                        }
                        EmailLicenseMatrix(LicenseMatrix);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

    }
}
