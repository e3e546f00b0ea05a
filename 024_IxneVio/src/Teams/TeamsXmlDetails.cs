/*
 * Holds one saved report definition for the query builder. It covers general naming, export
 * target, email delivery, description and tenant, all as auto-properties with no validation or
 * behaviour.
 */
namespace IxneVio.Teams
{
    /// <summary>
    /// Class representing the property of the Xml of the Query builder contents
    /// </summary>
    public class TeamsXmlDetails
    {
        #region Properties
        //General
        public string ReportName { get; set; }
        public string ReportHeader { get; set; }
        public string ReportCategory { get; set; }
        public string ReportCategoryHeader { get; set; }
        public string UserName { get; set; }     
        //Export
        public bool ExportChecked { get; set; }
        /// <summary>
        /// Stored whether or not ExportChecked is set. Nothing here ties the path to the flag.
        /// </summary>
        public string ExportPath { get; set; }
        public string OverwriteConditions { get; set; }
        //Email 
        public bool EmailChecked { get; set; }
        /// <summary>
        /// This flag is separate from EmailChecked, and both default to false.
        /// </summary>
        public bool EmailtoManualChecked { get; set; }
        public string SmtpServer { get; set; }
        public string EmailFrom { get; set; }
        public string EmailTo { get; set; }
        public string EmailSubject { get; set; }
        public string EmailAttachmentFormat { get; set; }
        /// <summary>
        /// Like every flag here it defaults to false, and unset strings stay null.
        /// </summary>
        public bool EmailCompressChecked { get; set; }
        public string EmailBodyText { get; set; }
        //Description
        public string Description { get; set; }
        //Tenant
        public string TenantName { get; set; }
        #endregion
    }
}
