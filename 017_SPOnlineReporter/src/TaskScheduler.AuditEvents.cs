/*
 * Turns the option names a user ticks into audit-event entries, and turns named date periods into
 * start and end dates. The three Audit methods each switch on one exact, case-sensitive option
 * name. Each builds SelectedCategories entries that pair a category tag with an internal event
 * name and a display label, and appends them to the form's shared taskEvents list in a fixed
 * order. Two options copy whatever is ticked in the lstFileEvents and lstSiteEvents lists instead
 * of fixed events. GetDateRange works out start and end dates from the clock for named periods and
 * passes the given values through otherwise. Every method logs exceptions through ErrorLog under
 * logSource and swallows them, so a caller never sees a failure.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Linq;
using System.Management.Automation;
using System.Security;
using System.Security.Cryptography;
using System.Web;
using System.Windows;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;

namespace SPOnlineReporter
{
    public partial class TaskScheduler : Form
    {
        /// <summary>
        /// Adds the audit events behind one ticked file-activity option to taskEvents, tagged with category
        /// "lstAuditFile". Unknown option names add nothing. The method does not check for repeats:
        /// "AuditFolder6" and "AuditFolder4" both add FileAccessed, and "AuditFolder7" and
        /// "AuditFolder3" both add FileDownloaded. Ticking both options of either pair gives
        /// duplicate entries.
        /// </summary>
        private void AuditFileActivities(String checkVal)
        {
            // Tag written to the log as the place an error happened, so log lines from this method
            // can be told apart from those of its sibling methods.
            string location = "FileActivities";
            try
            {
                // The case labels are compared as exact, case-sensitive strings, so "auditfolder1"
                // matches nothing and falls to the default case.
                switch (checkVal)
                {
                    case "AuditFolder1":
                        // Event holds the internal event name and EventDisplayName holds the
                        // readable label. The three entries are appended in this order, after
                        // anything already in taskEvents.
                        var filecheckedIn = new SelectedCategories { Category = "lstAuditFile", Event = "FileCheckedIn", EventDisplayName = "Checked in file" };
                        var filecheckedout = new SelectedCategories { Category = "lstAuditFile", Event = "FileCheckedOut", EventDisplayName = "Checked out file" };
                        var filecheckout = new SelectedCategories { Category = "lstAuditFile", Event = "FileCheckOutDiscarded", EventDisplayName = "Discarded file check out" };
                        taskEvents.Add(filecheckedIn);
                        taskEvents.Add(filecheckedout);
                        taskEvents.Add(filecheckout);
                        break;
                    case "AuditFolder2":
                        var fileCopied = new SelectedCategories { Category = "lstAuditFile", Event = "FileCopied", EventDisplayName = "Copied file" };
                        var fileMoved = new SelectedCategories { Category = "lstAuditFile", Event = "FileMoved", EventDisplayName = "Moved file" };

                        taskEvents.Add(fileCopied);
                        taskEvents.Add(fileMoved);
                        break;
                    case "AuditFolder3":
                        // This case adds both downloads and uploads, while the AuditFolder7 case
                        // below adds FileDownloaded alone.
                        var filedownload = new SelectedCategories { Category = "lstAuditFile", Event = "FileDownloaded", EventDisplayName = "Downloaded file" };
                        var fileUploaded = new SelectedCategories { Category = "lstAuditFile", Event = "FileUploaded", EventDisplayName = "Uploaded file" };

                        taskEvents.Add(filedownload);
                        taskEvents.Add(fileUploaded);
                        break;
                    case "AuditFolder4":
                        var fileAccessed = new SelectedCategories { Category = "lstAuditFile", Event = "FileAccessed", EventDisplayName = "Accessed file" };
                        var fileModified = new SelectedCategories { Category = "lstAuditFile", Event = "FileModified", EventDisplayName = "Modified file" };
                        var fileRenamed = new SelectedCategories { Category = "lstAuditFile", Event = "FileRenamed", EventDisplayName = "Renamed file" };

                        taskEvents.Add(fileAccessed);
                        taskEvents.Add(fileModified);
                        taskEvents.Add(fileRenamed);
                        break;
                    case "AuditFolder5":
                        var fileDeleted = new SelectedCategories { Category = "lstAuditFile", Event = "FileDeleted", EventDisplayName = "Deleted file" };
                        var fileRestored = new SelectedCategories { Category = "lstAuditFile", Event = "FileRestored", EventDisplayName = "Restored file" };

                        taskEvents.Add(fileDeleted);
                        taskEvents.Add(fileRestored);
                        break;
                    case "AuditFolder6":
                        var fileAccesse = new SelectedCategories { Category = "lstAuditFile", Event = "FileAccessed", EventDisplayName = "Accessed file" };

                        taskEvents.Add(fileAccesse);
                        break;
                    case "AuditFolder7":
                        var filedwnload = new SelectedCategories { Category = "lstAuditFile", Event = "FileDownloaded", EventDisplayName = "Downloaded file" };

                        taskEvents.Add(filedwnload);
                        break;
                    case "AuditFolder8":
                        // Adds one entry per item ticked in lstFileEvents, using each item's own internal
                        // and display names. If a checked item is not a ListBoxItems, item1 is
                        // null and the next access throws. The catch only logs it, so entries
                        // added before that item stay in taskEvents and the rest are skipped.
                        foreach (var checkedItem in lstFileEvents.CheckedItems)
                        {
                            var item1 = checkedItem as ListBoxItems;
                            SelectedCategories obj = new SelectedCategories();
                            obj.Category = "lstAuditFile";
                            obj.Event = item1.EventInternalName;
                            obj.EventDisplayName = item1.EventDisplayName;
                            taskEvents.Add(obj);
                        }
                        break;
                    case "AuditFolder9":
                        // Same as the lstFileEvents case, but reads from lstSiteEvents, and the entries still get the
                        // "lstAuditFile" category.
                        foreach (var checkedItem in lstSiteEvents.CheckedItems)
                        {
                            var item1 = checkedItem as ListBoxItems;
                            SelectedCategories obj = new SelectedCategories();
                            obj.Category = "lstAuditFile";
                            obj.Event = item1.EventInternalName;
                            obj.EventDisplayName = item1.EventDisplayName;
                            taskEvents.Add(obj);
                        }
                        break;
                    case "AuditFolder10":
                        // Both recycle-bin stages are added together, so ticking this option
                        // cannot pick only one stage.
                        var recyclebinfrststageAudit = new SelectedCategories { Category = "lstAuditFile", Event = "FileDeletedFirstStageRecycleBin", EventDisplayName = "Deleted file from recycle bin" };
                        var recyclebinsecstageAudit = new SelectedCategories { Category = "lstAuditFile", Event = "FileDeletedSecondStageRecycleBin", EventDisplayName = "Deleted file from Second Stage recycle bin" };
                        taskEvents.Add(recyclebinfrststageAudit);
                        taskEvents.Add(recyclebinsecstageAudit);
                        break;
                    case "AuditFolder11":
                        var versionsall = new SelectedCategories { Category = "lstAuditFile", Event = "FileVersionsAllRecycled", EventDisplayName = "Recycled all versions of file" };
                        var versionminors = new SelectedCategories { Category = "lstAuditFile", Event = "FileVersionsAllMinorsRecycled", EventDisplayName = "Recycled all minor versions of file" };
                        var versionrecycled = new SelectedCategories { Category = "lstAuditFile", Event = "FileVersionRecycled", EventDisplayName = "Recycled version of file" };
                        taskEvents.Add(versionsall);
                        taskEvents.Add(versionminors);
                        taskEvents.Add(versionrecycled);
                        break;
                    case "AuditFolder12":
                        var malwaredetect = new SelectedCategories { Category = "lstAuditFile", Event = "FileMalwareDetected", EventDisplayName = "Detected malware in file" };
                        taskEvents.Add(malwaredetect);
                        break;
                    case "AuditFolder13":
                        var pageviewed = new SelectedCategories { Category = "lstAuditFile", Event = "PageViewed", EventDisplayName = "Viewed page" };
                        taskEvents.Add(pageviewed);
                        break;
                    // A name with no case here adds nothing and writes nothing to the log.
                    default:
                        break;

                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a failure part-way through leaves taskEvents with
                // whatever was already added.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, location, ex.Message);
            }
        }

        /// <summary>
        /// Adds folder-activity events to taskEvents under category "lstAuditFolder". Unknown option names
        /// add nothing.
        /// </summary>
        private void AuditFoldersActivities(String checkVal)
        {
            // Log location tag for this method's catch block.
            string location = "FoldersActivities";
            try
            {
                // Same exact, case-sensitive matching as the file-activity switch. Each folder
                // option adds its two or three events in the order written.
                switch (checkVal)
                {
                    case "AuditFoldersin1":
                        var tcpy = new SelectedCategories { Category = "lstAuditFolder", Event = "FolderCopied", EventDisplayName = "Copied folder" };
                        var tmny = new SelectedCategories { Category = "lstAuditFolder", Event = "FolderMoved", EventDisplayName = "Moved folder" };
                        taskEvents.Add(tcpy);
                        taskEvents.Add(tmny);
                        break;
                    case "AuditFoldersin2":
                        var tmy = new SelectedCategories { Category = "lstAuditFolder", Event = "FolderModified", EventDisplayName = "Modified folder" };
                        var tny = new SelectedCategories { Category = "lstAuditFolder", Event = "FolderRenamed", EventDisplayName = "Renamed folder" };
                        taskEvents.Add(tmy);
                        taskEvents.Add(tny);
                        break;
                    case "AuditFoldersin3":
                        var tcY = new SelectedCategories { Category = "lstAuditFolder", Event = "FolderCreated", EventDisplayName = "Created folder" };
                        var tdY = new SelectedCategories { Category = "lstAuditFolder", Event = "FolderDeleted", EventDisplayName = "Deleted folder" };
                        var trY = new SelectedCategories { Category = "lstAuditFolder", Event = "FolderRestored", EventDisplayName = "Restored folder" };
                        taskEvents.Add(tcY);
                        taskEvents.Add(tdY);
                        taskEvents.Add(trY);
                        break;
                    case "AuditFoldersin4":
                        var tdr = new SelectedCategories { Category = "lstAuditFolder", Event = "FolderDeletedFirstStageRecycleBin", EventDisplayName = "Deleted folder from recycle bin" };
                        var tdrs = new SelectedCategories { Category = "lstAuditFolder", Event = "FolderDeletedSecondStageRecycleBin", EventDisplayName = "Deleted folder from second-stage recycle bin" };
                        taskEvents.Add(tdr);
                        taskEvents.Add(tdrs);
                        break;

                    default:
                        break;

                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged and nothing is rethrown, so the caller
                // cannot tell a failed call from one that added nothing.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, location, ex.Message);
            }
        }

        /// <summary>
        /// Adds site-administration events to taskEvents under category "lstAuditSPAdmin". Each
        /// "AuditsiteAdministrationN" option and its "AuditsiteAdministrationSPN" twin, for N from
        /// 1 to 3, add the same events.
        /// </summary>
        private void AuditSiteAdministration(String checkVal)
        {
            // Log location tag for this method's catch block.
            string location = "SiteAdministrationActivities";
            try
            {
                switch (checkVal)
                {
                    // Stacked case labels share one body, so the plain name and its SP twin run
                    // exactly the same code.
                    case "AuditsiteAdministration1":
                    case "AuditsiteAdministrationSP1":
                        var groupcreation = new SelectedCategories { Category = "lstAuditSPAdmin", Event = "AllowGroupCreationSet", EventDisplayName = "Allowed user to create groups" };
                        taskEvents.Add(groupcreation);
                        break;
                    case "AuditsiteAdministration2":
                    case "AuditsiteAdministrationSP2":
                        var siteCollectionCreated = new SelectedCategories { Category = "lstAuditSPAdmin", Event = "SiteCollectionCreated", EventDisplayName = "Created site collection" };
                        var siterenamed = new SelectedCategories { Category = "lstAuditSPAdmin", Event = "SiteRenamed", EventDisplayName = "Renamed site" };
                        var sitedeleted = new SelectedCategories { Category = "lstAuditSPAdmin", Event = "SiteDeleted", EventDisplayName = "Deleted site" };
                        taskEvents.Add(siteCollectionCreated);
                        taskEvents.Add(siterenamed);
                        taskEvents.Add(sitedeleted);
                        break;
                    case "AuditsiteAdministration3":
                    case "AuditsiteAdministrationSP3":
                        var sharingpolchanged = new SelectedCategories { Category = "lstAuditSPAdmin", Event = "SharingPolicyChanged", EventDisplayName = "Changed a sharing policy" };
                        taskEvents.Add(sharingpolchanged);
                        break;
                    // Options 4 to 6 have no SP twin label, so only the plain names reach these
                    // cases.
                    case "AuditsiteAdministration4":
                        // One option adds two entries, InactiveUsers and then ActiveUsers, both
                        // under the lstAuditSPAdmin category.
                        SelectedCategories UlnameASM = new SelectedCategories { Category = "lstAuditSPAdmin", Event = "InactiveUsers", EventDisplayName = "Inactive Users" };
                        SelectedCategories URoleASM = new SelectedCategories { Category = "lstAuditSPAdmin", Event = "ActiveUsers", EventDisplayName = "Active Users" };
                        taskEvents.Add(UlnameASM);
                        taskEvents.Add(URoleASM);
                        break;
                    case "AuditsiteAdministration5":
                        SelectedCategories UserActivity = new SelectedCategories { Category = "lstAuditSPAdmin", Event = "UsersActivity", EventDisplayName = "Users Activity" };
                        taskEvents.Add(UserActivity);
                        break;
                    case "AuditsiteAdministration6":
                        SelectedCategories SiteVisits = new SelectedCategories { Category = "lstAuditSPAdmin", Event = "SiteVisits", EventDisplayName = "Site Visits" };
                        taskEvents.Add(SiteVisits);
                        break;
                    // Matches and adds nothing. Because this switch has no default label, any name
                    // not listed also leaves the switch without adding anything.
                    case "AuditSite6":
                        break;

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, location, ex.Message);
            }
        }

        /// <summary>
        /// Maps a period name, matched without regard to case, to a start and end date; any other
        /// name returns startValue and endValue unchanged. C# requires both out parameters to be
        /// assigned on every path, which is why each case and the catch block set both.
        /// </summary>
        public void GetDateRange(string condition, DateTime startValue, DateTime endValue, out DateTime startDate, out DateTime endDate)
        {

            try
            {
                // ToLower follows the current culture. A null condition throws here, and the catch
                // hands back startValue and endValue.
                var x = condition.ToLower();

                switch (x)
                {
                    case "yesterday":
                        // DateTime.Now keeps the time of day, so start and end are the same
                        // instant one day back, not midnight-to-midnight bounds. For example, a
                        // call at 15:30 gives 15:30 yesterday for both.
                        var yesterdayDate = DateTime.Now.AddDays(-1);
                        startDate = yesterdayDate;
                        endDate = yesterdayDate;

                        break;
                    case "today":
                        // DateTime.Now is read twice, so endDate can be a little later than
                        // startDate. Both carry the current time of day rather than midnight.
                        startDate = DateTime.Now;
                        endDate = DateTime.Now;

                        break;
                    case "in the last 7 days":
                        // The start keeps the current time of day but the end is today's midnight.
                        // Called at 15:30 on a Wednesday, this gives the previous Wednesday at
                        // 15:30 as start and today at 00:00 as end.
                        var prev7day = DateTime.Now.AddDays(-7);
                        startDate = prev7day;
                        endDate = DateTime.Now.Date;
                        break;
                    case "last week":
                        // Weeks are treated as running from Sunday to Saturday.
                        var lweek = DayOfWeek.Sunday;

                        var dt = DateTime.Today;

                        // Steps back from today to the most recent Sunday, or stays on today if it
                        // is Sunday. This takes at most six steps, and the result is at midnight
                        // because Today carries no time.
                        while (dt.DayOfWeek != lweek)
                        {
                            dt = dt.AddDays(-1);
                        }

                        // Called on a Wednesday, dt is the Sunday three days back. The start is
                        // the Sunday seven days before that, and the end is the Saturday just
                        // before dt, both at 00:00.
                        startDate = dt.AddDays(-7);
                        endDate = dt.AddDays(-1);
                        break;
                    case "this week":
                        var thisweek = DayOfWeek.Sunday;
                        var dt1 = DateTime.Today;


                        // Same walk back to the current week's Sunday, ending at midnight.
                        while (dt1.DayOfWeek != thisweek)
                        {
                            dt1 = dt1.AddDays(-1);
                        }

                        // Six days after that Sunday is the current week's Saturday, so endDate
                        // can lie in the future.
                        var end = dt1.AddDays(6);

                        startDate = dt1;
                        endDate = end;
                        break;
                    case "last month":
                        // AddMonths(-1) moves January back to December of the previous year. When
                        // the previous month is shorter it clamps the day, but only the year and
                        // month are used below, so the clamped day has no effect.
                        var prevMonthDate = DateTime.Now.AddMonths(-1);
                        var pmonth = new DateTime(prevMonthDate.Year, prevMonthDate.Month, 1);
                        // DaysInMonth gives the month's last day, including 29 for a February in a
                        // leap year. The end is that day at 00:00, not at the end of the day.
                        var pmonth1 = new DateTime(prevMonthDate.Year, prevMonthDate.Month, DateTime.DaysInMonth(prevMonthDate.Year, prevMonthDate.Month));
                        startDate = pmonth;
                        endDate = pmonth1;
                        break;
                    case "this month":
                        // Runs from the first to the last day of the current month, both at 00:00,
                        // so the end usually lies in the future.
                        var ymonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        var ymonth1 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                        startDate = ymonth;
                        endDate = ymonth1;
                        break;
                    default:
                        // Any other text, including an empty string, hands back the caller's own
                        // values.
                        startDate = startValue;
                        endDate = endValue;
                        break;
                }

            }
            catch (Exception ex)
            {
                // Falls back to the caller's values so both out parameters are still set, then
                // logs the message under the "GetDateRange" location.
                startDate = startValue;
                endDate = endValue;

                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetDateRange", ex.Message);
            }
        }
    }
}
