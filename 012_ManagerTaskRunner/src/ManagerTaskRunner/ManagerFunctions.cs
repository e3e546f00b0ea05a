/*
 * Hands one run's settings to ManagerTaskRunner through GetParameters, then makes sure
 * Valuestore.RecipientCollection holds a recipient set. The two steps share static state on
 * ManagerTaskRunner and Valuestore, so GetParameters runs first and the cancel flag and
 * collections are read only after it returns.
 */
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;

namespace ManagerTaskRunner
{
    /// <summary>
    /// The report tables (the main program's FunctionsOfMA), and the hand-over of
    /// one run's settings to this runner's data collection.
    /// </summary>
    public class ManagerFunctions : IxneVio.FunctionsOfMA
    {
        public void GetData(string TenantName, string Url, string UserName, string Password, string SqlServerName, string SqlUserName, string SqlPassword, short SqlAuthentication, short DBType, string ReportId, string ReportCategory, string ReportName, bool AllMailboxes, bool SpecificMailboxes, Dictionary<string, string[]> RecipientCollection, SearchFilter.SearchFilterCollection ItemSearchFilterCollection, Dictionary<short, string[]> dicProxy, string OthReportTypeValue, DateTime StartDate, DateTime EndDate, string Timestamp, string ImportedCsvFileName, string ExportedCsvFileName, string LicensePlanName, string CurrentLocation, List<string> lstLicensePlan, Dictionary<int, string[]> diclicenseplans, bool SendAsPermission, bool FullAccessPermission) {
            // Every argument is passed on in the same order, with Valuestore.accessdblocation
            // added after DBType, since GetData itself has no such parameter.
            ManagerTaskRunner.GetParameters(TenantName, Url, UserName, Password, SqlServerName, SqlUserName, SqlPassword, SqlAuthentication, DBType, Valuestore.accessdblocation, ReportId, ReportCategory, ReportName, AllMailboxes, SpecificMailboxes, RecipientCollection, ItemSearchFilterCollection, dicProxy, OthReportTypeValue, StartDate, EndDate, Timestamp, ImportedCsvFileName, ExportedCsvFileName, LicensePlanName, CurrentLocation, lstLicensePlan, diclicenseplans, SendAsPermission, FullAccessPermission);

            // A collection that is already set is kept unless the run was cancelled; a cancelled
            // run replaces even a non-null collection.
            if (Valuestore.RecipientCollection == null || ManagerTaskRunner.blnCancel) {
                if (ManagerTaskRunner.blnCancel) {
                    // A cancelled run takes the runner's cancel-time collection.
                    Valuestore.RecipientCollection = ManagerTaskRunner.RecipientCollectionCancel;
                }
                else {
                    // Otherwise the null store is filled from the runner's regular collection.
                    Valuestore.RecipientCollection = ManagerTaskRunner.RecipientCollection;
                }
            }
        }
    }
}
