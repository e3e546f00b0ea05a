/*
 * Holds a flat set of settings as plain get/set properties with no logic, defaults or checks, so
 * whatever fills or reads an instance must do any validation.
 */
using System;

namespace IxneVio
{
    public class ManagerXmlDetails
    {
        public string ReportName { get; set; }
        public string ReportHeader { get; set; }
        public string ReportCategory { get; set; }
        public string ReportCategoryHeader { get; set; }
        public string DestinationUrl { get; set; }
        /// <summary>
        /// Stored as a bare int, so any value, including zero or negative, is accepted without
        /// checking.
        /// </summary>
        public int DestSpAuthenticationType { get; set; }
        public string DestWndUserName { get; set; }
        /// <summary>
        /// Unset dates stay at DateTime.MinValue, and nothing here requires StartDate to come
        /// before EndDate.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string StatisticsType { get; set; }
        /// <summary>
        /// No range is enforced, so zero and negative counts are stored as given.
        /// </summary>
        public int InactiveDays { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// Like every bool here, this reads false until set.
        /// </summary>
        public bool ODFilesChecked { get; set; }
        public bool ExportChecked { get; set; }
        public string ExportPath { get; set; }
        public string OverwriteConditions { get; set; }        
        public bool EmailChecked { get; set; }
        public bool EmailtoOwnerChecked { get; set; }
        public string EmailOwnerAttachmentFormat { get; set; }
        public bool EmailOwnerCompressChecked { get; set; }
        public bool EmailtoManualChecked { get; set; }
        public string SmtpServer { get; set; }
        public string EmailFrom { get; set; }
        public string EmailTo { get; set; }
        public string EmailSubject { get; set; }
        public string EmailAttachmentFormat { get; set; }
        public bool EmailCompressChecked { get; set; }
        public string EmailBodyText { get; set; }
        public string strCustomFields1 { get; set; }
        public string strCustomFields2 { get; set; }        
        public string Description { get; set; }
        public string TenantName { get; set; }
    }
}
