/*
 * Plain data holders with no behaviour of their own: organization-level unit counts, per-user
 * directory fields, per-service status entries shared by both, and a settings bag for a report's
 * dates, export and email delivery. Nothing here validates or links values. List properties start
 * out null until a caller assigns them.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Reflection.Emit;
using System.Web.Security;
using ExchgTaskRunner;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.Online.SharePoint.TenantManagement;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Pelvera.Office.Application;



namespace ExchgTaskRunner
{
    /// <summary>
    /// All unit counts are kept as strings, so any arithmetic or comparison on them needs parsing
    /// first; ServiceInformation is null until assigned.
    /// </summary>
    public class OrganizationInformation
    {
        public string AccountName { get; set; }
        public string AccountId { get; set; }
        public string ActiveUnits { get; set; }
        public string ConsumedUnits { get; set; }
        public string LockedOutUnits { get; set; }
        public List<ServiceDetails> ServiceInformation { get; set; }
        public string PartNumber { get; set; }
        public string SuspendedUnits { get; set; }
        public string WarningUnits { get; set; }

    }
    public class UsersInformation
    {
        /// <summary>
        /// Every field is typed object, so it can hold whatever value was read, including null;
        /// consumers must cast or call ToString before use.
        /// </summary>
        public object DisplayName { get; set; }
        public object ObjectId { get; set; }
        public object FirstName { get; set; }
        public object LastName { get; set; }
        public object EmailAddress { get; set; }
        public object MobilePhone { get; set; }
        public object Fax { get; set; }
        public object Office { get; set; }
        public object Department { get; set; }
        public object StreetAddress { get; set; }
        public object PostalCode { get; set; }
        public object City { get; set; }
        public object State { get; set; }
        public object Country { get; set; }
        public object BlackberryUser { get; set; }
        public object Licensed { get; set; }
        public List<ServiceDetails> ServiceInformation { get; set; }
        public object UsageLocation { get; set; }
        public object Title { get; set; }
    }
    /// <summary>
    /// One entry per service, used by both the organization and user lists; every field is a free
    /// string with no checks.
    /// </summary>
    public class ServiceDetails
    {
        public string AccountSKUId { get; set; }
        public string ServiceName { get; set; }
        public string ServiceType { get; set; }
        public string ServiceStatus { get; set; }
        public string TargetClass { get; set; }
    }

    /// <summary>
    /// Explicit values 0 and 1 keep the mapping stable when the enum is stored or compared as an
    /// integer.
    /// </summary>
    public enum OverwriteCondition
    {
        overwrite = 0,
        rename = 1
    }

    public class XmlDetails
    {
        public string ReportName { get; set; }
        public string ReportHeader { get; set; }
        public string ReportCategory { get; set; }
        public string ReportCategoryHeader { get; set; }
        /// <summary>
        /// Both dates default to DateTime.MinValue when unset, and nothing here checks that
        /// StartDate precedes EndDate.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string StatisticsType { get; set; }
        /// <summary>
        /// Defaults to 0 when the setting is absent.
        /// </summary>
        public int InactiveDays { get; set; }
        public string UserName { get; set; }

        public bool ExportChecked { get; set; }
        public string ExportPath { get; set; }
        /// <summary>
        /// Held as a string rather than an OverwriteCondition, so callers must parse it (for
        /// example "rename" with Enum.Parse gives value 1) before comparing.
        /// </summary>
        public string OverwriteConditions { get; set; }

        public bool EmailChecked { get; set; }
        /// <summary>
        /// Owner-targeted and manual email each carry their own attachment format and compression
        /// flag, so the two can differ.
        /// </summary>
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

        public string Exceed { get; set; }
        public string InternalSignal { get; set; }
        public string RecipientSelection { get; set; }
        /// <summary>
        /// An int with default 0 when unset.
        /// </summary>
        public int AllOrOne { get; set; }
        public string DateSeries { get; set; }
        public string CurrentView { get; set; }
        public bool IncludeSubFolders { get; set; }
        public bool IncludeCustomFolders { get; set; }
    }
}
