using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Security;

namespace SPTaskRunner
{
    /// <summary>
    /// parameter's.
    /// </summary>
    public class TaskXmlDetails
    {
        /// <summary>
        ///  destination Url.
        /// </summary>
        public string DestinationUrl { get; set; }

        /// <summary>
        /// Destination Authentication type.
        /// </summary>
        public int DestSpAuthenticationType { get; set; }

        /// <summary>
        /// Destination username.
        /// </summary>
        public string DestWndUserName { get; set; }

        /// <summary>
        /// Fed Url.
        /// </summary>
        public string FedAuthUrl { set; get; }

        /// <summary>
        /// Credential type.
        /// </summary>
        public string WndCredType { get; set; }

        /// <summary>
        /// tasK Name.
        /// </summary>
        public string ReportName { get; set; }

        /// <summary>
        /// Task category.
        /// </summary>
        public string ReportCategory { get; set; }

        /// <summary>
        /// Task Scope.
        /// </summary>
        public string ReportScope { get; set; }

        /// <summary>
        /// Scope List.
        /// </summary>
        public string ScopeList { get; set; }

        /// <summary>
        /// Whether including od sites.
        /// </summary>
        public bool IncludeODFilesChecked { get; set; }

        /// <summary>
        /// Export checked.
        /// </summary>
        public bool ExportChecked { get; set; }

        /// <summary>
        /// Export Path.
        /// </summary>
        public string ExportPath { get; set; }

        /// <summary>
        /// Publish checked.
        /// </summary>
        public bool PublishChecked { get; set; }

        /// <summary>
        /// Whether same site.
        /// </summary>
        public bool PublishSameSite { get; set; }

        /// <summary>
        /// Whether different site.
        /// </summary>
        public bool PublishDifferentSite { get; set; }

        /// <summary>
        /// Publish Url.
        /// </summary>
        public string PublishUrl { get; set; }

        /// <summary>
        /// Publish authentication type.
        /// </summary>
        public int PublishSpAuthenticationType { get; set; }

        /// <summary>
        /// Publish username.
        /// </summary>
        public string PublishWndUserName { get; set; }

        /// <summary>
        /// Publish fed url.
        /// </summary>
        public string PublishFedAuthUrl { get; set; }

        /// <summary>
        /// Publish credential type.
        /// </summary>
        public string PublishWndCredType { get; set; }

        /// <summary>
        /// Library name.
        /// </summary>
        public string PublishLibraryName { get; set; }

        /// <summary>
        /// File name.
        /// </summary>
        public string PublishFileName { get; set; }

        /// <summary>
        /// File format.
        /// </summary>
        public string PublishFileFormat { get; set; }

        /// <summary>
        /// Overwriting conditions.
        /// </summary>
        public string OverwriteConditions { get; set; }

        /// <summary>
        /// Email checked.
        /// </summary>
        public bool EmailChecked { get; set; }

        /// <summary>
        /// Email to owner.
        /// </summary>
        public bool EmailtoOwnerChecked { get; set; }

        /// <summary>
        /// Email to owner attachment format.
        /// </summary>
        public string EmailOwnerAttachmentFormat { get; set; }

        /// <summary>
        /// Whether to owner compress option obtained.
        /// </summary>
        public bool EmailOwnerCompressChecked { get; set; }

        /// <summary>
        /// Email to manual.
        /// </summary>
        public bool EmailtoManualChecked { get; set; }

        /// <summary>
        /// SMTP server.
        /// </summary>
        public string SmtpServer { get; set; }

        /// <summary>
        /// Email from.
        /// </summary>
        public string EmailFrom { get; set; }

        /// <summary>
        /// Email to.
        /// </summary>
        public string EmailTo { get; set; }

        /// <summary>
        /// Email subject.
        /// </summary>
        public string EmailSubject { get; set; }

        /// <summary>
        /// Email attachment format.
        /// </summary>
        public string EmailAttachmentFormat { get; set; }

        /// <summary>
        /// Email compress checked.
        /// </summary>
        public bool EmailCompressChecked { get; set; }

        /// <summary>
        /// Email body text.
        /// </summary>
        public string EmailBodyText { get; set; }
        
        /// <summary>
        /// custom fields.
        /// </summary>
        public string strCustomFields1 { get; set; }

        /// <summary>
        /// description.
        /// </summary>
        public string Description { get; set; }       

        /// <summary>
        /// TenantName.
        /// </summary>
        public string TenantName { get; set; }

        /// <summary>
        /// export over write.
        /// </summary>
        public string ExportOverwrite { get; set; }
    
    }
}
