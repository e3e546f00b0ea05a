using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;

namespace ExchgTaskRunner
{
    /// <summary>
    /// The report table names and tables of the Exchange reports (the manager runner's
    /// ManagerFunctions, which knows every report category), and the hand-over of one run's
    /// settings to this runner's data collection.
    /// </summary>
    public class ExchgFunctions : ManagerTaskRunner.ManagerFunctions
    {
        public void GetData(string TenantName, string Url, string UserName, string Password, string SqlServerName, string SqlUserName,
                            string SqlPassword, short SqlAuthentication, short DBType, string ReportId, string ReportCategory,
                            string ReportName, bool AllMailboxes, bool SpecificMailboxes, Dictionary<String, String[]> RecipientCollection,
                            SearchFilter.SearchFilterCollection ItemSearchFilterCollection, Dictionary<short, string[]> dicProxy, string OthReportTypeValue,
                            DateTime StartDate, DateTime EndDate, string Timestamp, string ImportedCsvFileName, string ExportedCsvFileName,
                            string LicensePlanName, string CurrentLocation, List<string> lstLicensePlan, Dictionary<int, string[]> diclicenseplans,
                            bool SendAsPermission, bool FullAccessPermission)
        {
            ExchgTaskRunner.GetParameters(TenantName, Url, UserName, Password, SqlServerName, SqlUserName, SqlPassword, SqlAuthentication, DBType,
                MailSuite.Support.Valuestore.accessdblocation, ReportId, ReportCategory, ReportName, AllMailboxes, SpecificMailboxes, RecipientCollection,
                ItemSearchFilterCollection, dicProxy, OthReportTypeValue, StartDate, EndDate, Timestamp, ImportedCsvFileName, ExportedCsvFileName,
                LicensePlanName, CurrentLocation, lstLicensePlan, diclicenseplans, SendAsPermission, FullAccessPermission);
        }
    }
}
