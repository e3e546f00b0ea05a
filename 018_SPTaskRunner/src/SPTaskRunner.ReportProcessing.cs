/*
 * Sends one report ID to the routine that builds that report, passing each routine the stored user
 * name and password from Valuestore plus the form's taskDetails. Each awaited routine completes
 * before ProcessReports returns.
 */
using System;
using SPOReporter.Global;
using System.Windows.Forms;
using System.Web;
using Microsoft.SharePoint.Client;
using System.Security;
using System.IO.Compression;
using Pelvera.Common.Logger;
using MailSuite.Support;
using Newtonsoft.Json;
using SPOnlineReporter;
using Pelvera.Web;
using Pelvera.Office365Suite.Resources.Scripts;
using Pelvera.Office365Suite.Components.SpoAdminReports;
using Pelvera.Office365Suite.Components.SpoUserReports;
using System.Threading.Tasks;
using Pelvera.Common.SqLiteEntityHelper;
using Pelvera.Reports.Base;
using System.Management.Automation;
namespace SPTaskRunner
{
    public partial class SPTaskRunner : System.Windows.Forms.Form
    {
        /// <summary>
        /// ReportIDs holds a single ID compared against the SpoReportIds values. An ID matching no
        /// case runs no report and raises no error.
        /// </summary>
        private async Task ProcessReports(string ReportIDs)
        {
            // String switch labels must be compile-time constants, so these SpoReportIds members
            // are const strings; matching is ordinal and case-sensitive.
            switch (ReportIDs)
            {
                case SpoReportIds.OneDriveStorage:

                    await RunOneDriveStorageAsync(Valuestore.UserName, Valuestore.Password, taskDetails);
                    break;
                case SpoReportIds.TopOneDriveUsers:
                    // Only these case pairings decide which routine serves each ID, so keep each
                    // label with its call when editing.
                    await EnumerateOneDriveStorage(Valuestore.UserName, Valuestore.Password, taskDetails);
                    break;
                case SpoReportIds.Groups:
                    await EnumerateTopOneDriveUsers(Valuestore.UserName, Valuestore.Password, taskDetails);
                    break;
                case SpoReportIds.GroupMembers:
                    await RunReportAsync(Valuestore.UserName, Valuestore.Password, taskDetails);
                    break;
                case SpoReportIds.Users:
                    await ProcessUserDataAsync(Valuestore.UserName, Valuestore.Password, taskDetails);
                    break;
                case SpoReportIds.GuestUsers:
                    await ExecuteReportAsync(Valuestore.UserName, Valuestore.Password, taskDetails);
                    break;
                case SpoReportIds.Apps:
                    await ExecuteExportAsync(Valuestore.UserName, Valuestore.Password, taskDetails);
                    break;
                case SpoReportIds.Device:
                    await ExecuteTaskAsync(Valuestore.UserName, Valuestore.Password, taskDetails);
                    break;
                case SpoReportIds.PerRequestAccess:
                    // This call is not awaited, so ProcessReports continues as soon as
                    // FillUsersFromGraph returns.
                    FillUsersFromGraph(Valuestore.UserName, Valuestore.Password, taskDetails);
                    break;
            }
        }
    }
}
