/*
 * Carries report, date-range, export and email settings as public read-write properties with no
 * logic, validation or defaults of its own, so any property never assigned keeps its language
 * default.
 */
using MailSuite.Support;
using System;

namespace AuditTaskRunner
{
    /// <summary>
    /// Each property stands alone: nothing here ties a date-range option string to its matching
    /// start and end dates, or checks that a start date comes before its end date.
    /// </summary>
    public class XmlDetails
    {
        public string ReportName { get; set; }
        public string ReportHeader { get; set; }
        public string ReportCategory { get; set; }
        public string ReportCategoryHeader { get; set; }
        public string OtherReportsDateRangeOption { get; set; }
        /// <summary>
        /// An unassigned DateTime stays DateTime.MinValue rather than null, so comparing against
        /// that value is the only way to tell an unset date.
        /// </summary>
        public DateTime OtherReportsStartDate { get; set; }
        public DateTime OtherReportsEndDate { get; set; }
        public string OtherReportsUserType { get; set; }
        /// <summary>
        /// An int that is never assigned reads 0, and no range is enforced, so negative values are
        /// accepted.
        /// </summary>
        public int OtherReportsRecentDays { get; set; }
        public string SpecificReportsDateRangeOption { get; set; }
        public DateTime SpecificReportsStartDate { get; set; }
        public DateTime SpecificReportsEndDate { get; set; }
        public string SpecificReportsUserType { get; set; }
        public string TopReportsDateRangeOption { get; set; }
        public DateTime TopReportsStartDate { get; set; }
        public DateTime TopReportsEndDate { get; set; }
        public int TopReportsTopUsers { get; set; }
        public string NewUserReportsDateRangeOption { get; set; }
        public DateTime NewUserReportsStartDate { get; set; }
        public DateTime NewUserReportsEndDate { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// ExportChecked is false unless it is assigned.
        /// </summary>
        public Boolean ExportChecked { get; set; }
        public string ExportPath { get; set; }
        public string OverwriteConditions { get; set; }
        /// <summary>
        /// EmailChecked is false unless it is assigned, and the string properties below it stay
        /// null until set.
        /// </summary>
        public Boolean EmailChecked { get; set; }
        public string SmtpServer { get; set; }
        public string EmailFrom { get; set; }
        public string EmailTo { get; set; }
        public string EmailSubject { get; set; }
        public string EmailAttachmentFormat { get; set; }
        public Boolean EmailCompressChecked { get; set; }
        public string EmailBodyText { get; set; }
        public string Description { get; set; }
        public string TenantName { get; set; }
        public string ScheduleReportType { get; set; }
        public string UsersTypeSiteAdmin { get; set; }
        public string WorkLoads { get; set; }

    }
}
