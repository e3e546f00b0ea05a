using System;
using System.Windows.Media;

namespace IxneVio
{
    /// <summary>
    /// Listview columns class
    /// </summary>
    public class CallR5Class
    {
        /// <summary>
        /// Call Summary Report
        /// </summary>
        public CallR5Class()
        {
            // Each brush column gets its own SolidColorBrush instance, so recoloring one cell's
            // Color changes only that cell and never another row or column. A brush left untouched
            // stays transparent and shows no highlight.
            ReportInstanceDateTime1 = new SolidColorBrush(Colors.Transparent); ChangeType1 = new SolidColorBrush(Colors.Transparent); ObjectName1 = new SolidColorBrush(Colors.Transparent); DisplayName1 = new SolidColorBrush(Colors.Transparent); FirstName1 = new SolidColorBrush(Colors.Transparent); LastName1 = new SolidColorBrush(Colors.Transparent); Alias1 = new SolidColorBrush(Colors.Transparent); HomeServer1 = new SolidColorBrush(Colors.Transparent); IssuewarningatKB1 = new SolidColorBrush(Colors.Transparent); ProhibitsendatKB1 = new SolidColorBrush(Colors.Transparent); ProhibitsendandreceiveatKB1 = new SolidColorBrush(Colors.Transparent); DeletedItemRetentionSettings1 = new SolidColorBrush(Colors.Transparent); KeepDeletedItemFordays1 = new SolidColorBrush(Colors.Transparent); DoNotPermanentlyDeleteItems1 = new SolidColorBrush(Colors.Transparent);
        }
        /// <summary>
        /// Read ReportInstanceDateTime
        /// </summary>
        public string ReportInstanceDateTime
        {
            // Unset string columns stay null rather than empty, so code reading a row must allow
            // for null in any text column.
            get;
            set;
        }
        /// <summary>
        /// Brush for ReportInstanceDateTime
        /// </summary>
        public Brush ReportInstanceDateTime1
        {
            // This brush pairs with ReportInstanceDateTime by name. Renaming one side without the
            // other breaks the pairing.
            get;
            set;
        }
        /// <summary>
        /// Read ChangeType
        /// </summary>
        public string ChangeType
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for ChangeType
        /// </summary>
        public Brush ChangeType1
        {
            get;
            set;
        }
        /// <summary>
        /// Read ObjectName
        /// </summary>
        public string ObjectName
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for ObjectName
        /// </summary>
        public Brush ObjectName1
        {
            get;
            set;
        }
        /// <summary>
        /// Read DisplayName
        /// </summary>
        public string DisplayName
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for DisplayName
        /// </summary>
        public Brush DisplayName1
        {
            get;
            set;
        }

        /// <summary>
        /// Read FirstName
        /// </summary>
        public string FirstName
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for FirstName
        /// </summary>
        public Brush FirstName1
        {
            get;
            set;
        }
        /// <summary>
        /// Read LastName
        /// </summary>
        public string LastName
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for LastName
        /// </summary>
        public Brush LastName1
        {
            get;
            set;
        }
        /// <summary>
        /// Read Alias
        /// </summary>
        public string Alias
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for Alias
        /// </summary>
        public Brush Alias1
        {
            get;
            set;
        }
        /// <summary>
        /// Read HomeServer
        /// </summary>
        public string HomeServer
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for HomeServer
        /// </summary>
        public Brush HomeServer1
        {
            get;
            set;
        }
        /// <summary>
        /// Read IssuewarningatKB
        /// </summary>
        public int IssuewarningatKB
        {
            // The int quota columns default to 0 when never assigned, so a missing quota and a
            // real zero look the same in the row.
            get;
            set;
        }
        /// <summary>
        /// Brush for IssuewarningatKB
        /// </summary>
        public Brush IssuewarningatKB1
        {
            get;
            set;
        }
        /// <summary>
        /// Read ProhibitsendatKB
        /// </summary>
        public int ProhibitsendatKB
        {
            // Same KB unit and int range as IssuewarningatKB. An unassigned value reads as 0.
            get;
            set;
        }
        /// <summary>
        /// Brush for ProhibitsendatKB
        /// </summary>
        public Brush ProhibitsendatKB1
        {
            get;
            set;
        }
        /// <summary>
        /// Read ProhibitsendandreceiveatKB
        /// </summary>
        public int ProhibitsendandreceiveatKB
        {
            // Same KB unit and int range as the other quota columns. An unassigned value reads as
            // 0.
            get;
            set;
        }
        /// <summary>
        /// Brush for ProhibitsendandreceiveatKB
        /// </summary>
        public Brush ProhibitsendandreceiveatKB1
        {
            get;
            set;
        }
        /// <summary>
        /// Read DeletedItemRetentionSettings
        /// </summary>
        public string DeletedItemRetentionSettings
        {
            // Retention columns are kept as text, so no numeric check or unit conversion happens
            // in this class.
            get;
            set;
        }
        /// <summary>
        /// Brush for DeletedItemRetentionSettings
        /// </summary>
        public Brush DeletedItemRetentionSettings1
        {
            get;
            set;
        }
        /// <summary>
        /// Read KeepDeletedItemFordays
        /// </summary>
        public string KeepDeletedItemFordays
        {
            // Day counts are kept as a string here, unlike the int KB columns, so sorting on this
            // column is by text: "10" comes before "9".
            get;
            set;
        }
        /// <summary>
        /// Brush for KeepDeletedItemFordays
        /// </summary>
        public Brush KeepDeletedItemFordays1
        {
            get;
            set;
        }
        /// <summary>
        /// Read DoNotPermanentlyDeleteItems
        /// </summary>
        public string DoNotPermanentlyDeleteItems
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for DoNotPermanentlyDeleteItems
        /// </summary>
        public Brush DoNotPermanentlyDeleteItems1
        {
            get;
            set;
        }
    }
    /// <summary>
    /// Listview columns class
    /// </summary>
    public class CallR7Class
    {
        /// <summary>
        /// Call Mailbox Size Reports - Detailed Report
        /// </summary>
        public CallR7Class()
        {
            // This constructor covers more columns than CallR5Class, including Email, MailboxPlan,
            // MailboxType and the size and logon columns. Each brush starts transparent and is a
            // separate instance per row.
            ReportInstanceDateTime1 = new SolidColorBrush(Colors.Transparent); ChangeType1 = new SolidColorBrush(Colors.Transparent); ObjectName1 = new SolidColorBrush(Colors.Transparent); DisplayName1 = new SolidColorBrush(Colors.Transparent); Email1 = new SolidColorBrush(Colors.Transparent); FirstName1 = new SolidColorBrush(Colors.Transparent); LastName1 = new SolidColorBrush(Colors.Transparent); Alias1 = new SolidColorBrush(Colors.Transparent); HomeServer1 = new SolidColorBrush(Colors.Transparent); MailboxPlan1 = new SolidColorBrush(Colors.Transparent); IssuewarningatKB1 = new SolidColorBrush(Colors.Transparent); ProhibitsendatKB1 = new SolidColorBrush(Colors.Transparent); ProhibitsendandreceiveatKB1 = new SolidColorBrush(Colors.Transparent); MailboxType1 = new SolidColorBrush(Colors.Transparent); DatabaseName1 = new SolidColorBrush(Colors.Transparent); TotalSizeKB1 = new SolidColorBrush(Colors.Transparent); Totalnumberofitems1 = new SolidColorBrush(Colors.Transparent); LastLogonTime1 = new SolidColorBrush(Colors.Transparent); LastLogoffTime1 = new SolidColorBrush(Colors.Transparent); DeletedItemsKB1 = new SolidColorBrush(Colors.Transparent); StorageLimits1 = new SolidColorBrush(Colors.Transparent); Totalnumberofassociatedmessages1 = new SolidColorBrush(Colors.Transparent); Totalnumberofdeleteditems1 = new SolidColorBrush(Colors.Transparent); LastLoggedOnUserAccount1 = new SolidColorBrush(Colors.Transparent);
        }
        /// <summary>
        /// Read ReportInstanceDateTime
        /// </summary>
        public string ReportInstanceDateTime
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for ReportInstanceDateTime
        /// </summary>
        public Brush ReportInstanceDateTime1
        {
            get;
            set;
        }
        /// <summary>
        /// Read ChangeType
        /// </summary>
        public string ChangeType
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for ChangeType
        /// </summary>
        public Brush ChangeType1
        {
            get;
            set;
        }
        /// <summary>
        /// Read ObjectName
        /// </summary>
        public string ObjectName
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for ObjectName
        /// </summary>
        public Brush ObjectName1
        {
            get;
            set;
        }
        /// <summary>
        /// Read DisplayName
        /// </summary>
        public string DisplayName
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for DisplayName
        /// </summary>
        public Brush DisplayName1
        {
            get;
            set;
        }
        /// <summary>
        /// Read Email
        /// </summary>
        public string Email
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for Email
        /// </summary>
        public Brush Email1
        {
            get;
            set;
        }
        /// <summary>
        /// Read FirstName
        /// </summary>
        public string FirstName
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for FirstName
        /// </summary>
        public Brush FirstName1
        {
            get;
            set;
        }
        /// <summary>
        /// Read LastName
        /// </summary>
        public string LastName
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for LastName
        /// </summary>
        public Brush LastName1
        {
            get;
            set;
        }
        /// <summary>
        /// Read Alias
        /// </summary>
        public string Alias
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for Alias
        /// </summary>
        public Brush Alias1
        {
            get;
            set;
        }
        /// <summary>
        /// Read HomeServer
        /// </summary>
        public string HomeServer
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for HomeServer
        /// </summary>
        public Brush HomeServer1
        {
            get;
            set;
        }
        /// <summary>
        /// Read MailboxPlan
        /// </summary>
        public string MailboxPlan
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for MailboxPlan
        /// </summary>
        public Brush MailboxPlan1
        {
            get;
            set;
        }
        /// <summary>
        /// Read IssuewarningatKB
        /// </summary>
        public int IssuewarningatKB
        {
            // The value is in KB, with the int range capping it at 2147483647 KB. For example,
            // 1048576 KB is 1 GB. An unassigned value reads as 0.
            get;
            set;
        }
        /// <summary>
        /// Brush for IssuewarningatKB
        /// </summary>
        public Brush IssuewarningatKB1
        {
            get;
            set;
        }
        /// <summary>
        /// Read ProhibitsendatKB
        /// </summary>
        public int ProhibitsendatKB
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for ProhibitsendatKB
        /// </summary>
        public Brush ProhibitsendatKB1
        {
            get;
            set;
        }
        /// <summary>
        /// Read ProhibitsendandreceiveatKB
        /// </summary>
        public int ProhibitsendandreceiveatKB
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for ProhibitsendandreceiveatKB
        /// </summary>
        public Brush ProhibitsendandreceiveatKB1
        {
            get;
            set;
        }
        /// <summary>
        /// Read MailboxType
        /// </summary>
        public string MailboxType
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for MailboxType
        /// </summary>
        public Brush MailboxType1
        {
            get;
            set;
        }
        /// <summary>
        /// Read DatabaseName
        /// </summary>
        public string DatabaseName
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for DatabaseName
        /// </summary>
        public Brush DatabaseName1
        {
            get;
            set;
        }
        /// <summary>
        /// Read TotalSizeKB
        /// </summary>
        public int TotalSizeKB
        {
            // The total mailbox size is in KB as an int. For example, 5242880 KB is 5 GB. Sizes
            // above 2147483647 KB cannot be held here, and an unassigned value reads as 0.
            get;
            set;
        }
        /// <summary>
        /// Brush for TotalSizeKB
        /// </summary>
        public Brush TotalSizeKB1
        {
            get;
            set;
        }
        /// <summary>
        /// Read Totalnumberofitems
        /// </summary>
        public int Totalnumberofitems
        {
            // Item counts default to 0, so a row filled without this value looks like an empty
            // mailbox.
            get;
            set;
        }
        /// <summary>
        /// Brush for Totalnumberofitems
        /// </summary>
        public Brush Totalnumberofitems1
        {
            get;
            set;
        }
        /// <summary>
        /// Read LastLogonTime
        /// </summary>
        public string LastLogonTime
        {
            // Logon times are stored as strings, so the format is whatever the producer wrote, and
            // sorting is by text, not by time.
            get;
            set;
        }
        /// <summary>
        /// Brush for LastLogonTime
        /// </summary>
        public Brush LastLogonTime1
        {
            get;
            set;
        }
        /// <summary>
        /// Read LastLogoffTime
        /// </summary>
        public string LastLogoffTime
        {
            // Same text storage as LastLogonTime. An unset value is null.
            get;
            set;
        }
        /// <summary>
        /// Brush for LastLogoffTime
        /// </summary>
        public Brush LastLogoffTime1
        {
            get;
            set;
        }
        /// <summary>
        /// Read DeletedItemsKB
        /// </summary>
        public int DeletedItemsKB
        {
            // Deleted item size is in KB as an int. For example, 512000 KB is 500 MB. An
            // unassigned value reads as 0.
            get;
            set;
        }
        /// <summary>
        /// Brush for DeletedItemsKB
        /// </summary>
        public Brush DeletedItemsKB1
        {
            get;
            set;
        }
        /// <summary>
        /// Read StorageLimits
        /// </summary>
        public string StorageLimits
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for StorageLimits
        /// </summary>
        public Brush StorageLimits1
        {
            get;
            set;
        }
        /// <summary>
        /// Read Totalnumberofassociatedmessages
        /// </summary>
        public int Totalnumberofassociatedmessages
        {
            // Counts default to 0 when not assigned.
            get;
            set;
        }
        /// <summary>
        /// Brush for Totalnumberofassociatedmessages
        /// </summary>
        public Brush Totalnumberofassociatedmessages1
        {
            get;
            set;
        }
        /// <summary>
        /// Read Totalnumberofdeleteditems
        /// </summary>
        public int Totalnumberofdeleteditems
        {
            // Counts default to 0 when not assigned.
            get;
            set;
        }
        /// <summary>
        /// Brush for Totalnumberofdeleteditems
        /// </summary>
        public Brush Totalnumberofdeleteditems1
        {
            get;
            set;
        }
        /// <summary>
        /// Read LastLoggedOnUserAccount
        /// </summary>
        public string LastLoggedOnUserAccount
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for LastLoggedOnUserAccount
        /// </summary>
        public Brush LastLoggedOnUserAccount1
        {
            get;
            set;
        }
    }
    /// <summary>
    /// Listview columns class
    /// </summary>
    public class CallR12Class
    {
        /// <summary>
        /// Call Mailbox Size Reports - Summary Report
        /// </summary>
        public CallR12Class()
        {
            // This constructor holds the summary column set: no Alias, HomeServer, MailboxPlan or
            // quota columns, unlike CallR7Class. Each brush starts transparent and is a separate
            // instance per row.
            ReportInstanceDateTime1 = new SolidColorBrush(Colors.Transparent); ChangeType1 = new SolidColorBrush(Colors.Transparent); ObjectName1 = new SolidColorBrush(Colors.Transparent); DisplayName1 = new SolidColorBrush(Colors.Transparent); Email1 = new SolidColorBrush(Colors.Transparent); FirstName1 = new SolidColorBrush(Colors.Transparent); LastName1 = new SolidColorBrush(Colors.Transparent); MailboxType1 = new SolidColorBrush(Colors.Transparent); DatabaseName1 = new SolidColorBrush(Colors.Transparent); TotalSizeKB1 = new SolidColorBrush(Colors.Transparent); Totalnumberofitems1 = new SolidColorBrush(Colors.Transparent); LastLogonTime1 = new SolidColorBrush(Colors.Transparent); LastLogoffTime1 = new SolidColorBrush(Colors.Transparent); DeletedItemsKB1 = new SolidColorBrush(Colors.Transparent); StorageLimits1 = new SolidColorBrush(Colors.Transparent); Totalnumberofassociatedmessages1 = new SolidColorBrush(Colors.Transparent); Totalnumberofdeleteditems1 = new SolidColorBrush(Colors.Transparent); LastLoggedOnUserAccount1 = new SolidColorBrush(Colors.Transparent);
        }
        /// <summary>
        /// Read ReportInstanceDateTime
        /// </summary>
        public string ReportInstanceDateTime
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for ReportInstanceDateTime
        /// </summary>
        public Brush ReportInstanceDateTime1
        {
            get;
            set;
        }
        /// <summary>
        /// Read ChangeType
        /// </summary>
        public string ChangeType
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for ChangeType
        /// </summary>
        public Brush ChangeType1
        {
            get;
            set;
        }
        /// <summary>
        /// Read ObjectName
        /// </summary>
        public string ObjectName
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for ObjectName
        /// </summary>
        public Brush ObjectName1
        {
            get;
            set;
        }
        /// <summary>
        /// Read DisplayName
        /// </summary>
        public string DisplayName
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for DisplayName
        /// </summary>
        public Brush DisplayName1
        {
            get;
            set;
        }
        /// <summary>
        /// Read Email
        /// </summary>
        public string Email
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for Email
        /// </summary>
        public Brush Email1
        {
            get;
            set;
        }
        /// <summary>
        /// Read FirstName
        /// </summary>
        public string FirstName
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for FirstName
        /// </summary>
        public Brush FirstName1
        {
            get;
            set;
        }
        /// <summary>
        /// Read LastName
        /// </summary>
        public string LastName
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for LastName
        /// </summary>
        public Brush LastName1
        {
            get;
            set;
        }
        /// <summary>
        /// Read MailboxType
        /// </summary>
        public string MailboxType
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for MailboxType
        /// </summary>
        public Brush MailboxType1
        {
            get;
            set;
        }
        /// <summary>
        /// Read DatabaseName
        /// </summary>
        public string DatabaseName
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for DatabaseName
        /// </summary>
        public Brush DatabaseName1
        {
            get;
            set;
        }
        /// <summary>
        /// Read TotalSizeKB
        /// </summary>
        public int TotalSizeKB
        {
            // The value is in KB as an int, capped at 2147483647 KB. For example, 10485760 KB is
            // 10 GB. An unassigned value reads as 0.
            get;
            set;
        }
        /// <summary>
        /// Brush for TotalSizeKB
        /// </summary>
        public Brush TotalSizeKB1
        {
            get;
            set;
        }
        /// <summary>
        /// Read Totalnumberofitems
        /// </summary>
        public int Totalnumberofitems
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for Totalnumberofitems
        /// </summary>
        public Brush Totalnumberofitems1
        {
            get;
            set;
        }
        /// <summary>
        /// Read LastLogonTime
        /// </summary>
        public string LastLogonTime
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for LastLogonTime
        /// </summary>
        public Brush LastLogonTime1
        {
            get;
            set;
        }
        /// <summary>
        /// Read LastLogoffTime
        /// </summary>
        public string LastLogoffTime
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for LastLogoffTime
        /// </summary>
        public Brush LastLogoffTime1
        {
            get;
            set;
        }
        /// <summary>
        /// Read DeletedItemsKB
        /// </summary>
        public int DeletedItemsKB
        {
            // Deleted item size is in KB as an int. An unassigned value reads as 0.
            get;
            set;
        }
        /// <summary>
        /// Brush for DeletedItemsKB
        /// </summary>
        public Brush DeletedItemsKB1
        {
            get;
            set;
        }
        /// <summary>
        /// Read StorageLimits
        /// </summary>
        public string StorageLimits
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for StorageLimits
        /// </summary>
        public Brush StorageLimits1
        {
            get;
            set;
        }
        /// <summary>
        /// Read Totalnumberofassociatedmessages
        /// </summary>
        public int Totalnumberofassociatedmessages
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for Totalnumberofassociatedmessages
        /// </summary>
        public Brush Totalnumberofassociatedmessages1
        {
            get;
            set;
        }
        /// <summary>
        /// Read Totalnumberofdeleteditems
        /// </summary>
        public int Totalnumberofdeleteditems
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for Totalnumberofdeleteditems
        /// </summary>
        public Brush Totalnumberofdeleteditems1
        {
            get;
            set;
        }
        /// <summary>
        /// Read LastLoggedOnUserAccount
        /// </summary>
        public string LastLoggedOnUserAccount
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for LastLoggedOnUserAccount
        /// </summary>
        public Brush LastLoggedOnUserAccount1
        {
            get;
            set;
        }
    }
    /// <summary>
    /// Listview columns class
    /// </summary>
    public class CallG1Class
    {
        /// <summary>
        /// Call Distribution Group Reports - Summary Report
        /// </summary>
        public CallG1Class()
        {
            // This constructor covers the group summary columns. Every brush starts transparent
            // and is separate per row, so highlighting one group's cell leaves the other rows
            // unchanged.
            ReportInstanceDateTime1 = new SolidColorBrush(Colors.Transparent); ChangeType1 = new SolidColorBrush(Colors.Transparent); ObjectName1 = new SolidColorBrush(Colors.Transparent); DisplayName1 = new SolidColorBrush(Colors.Transparent); Alias1 = new SolidColorBrush(Colors.Transparent); Email1 = new SolidColorBrush(Colors.Transparent); RecipientType1 = new SolidColorBrush(Colors.Transparent); GroupType1 = new SolidColorBrush(Colors.Transparent); ManagedBy1 = new SolidColorBrush(Colors.Transparent); Created1 = new SolidColorBrush(Colors.Transparent); Modified1 = new SolidColorBrush(Colors.Transparent);
        }
        /// <summary>
        /// Read ReportInstanceDateTime
        /// </summary>
        public string ReportInstanceDateTime
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for ReportInstanceDateTime
        /// </summary>
        public Brush ReportInstanceDateTime1
        {
            get;
            set;
        }
        /// <summary>
        /// Read ChangeType
        /// </summary>
        public string ChangeType
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for ChangeType
        /// </summary>
        public Brush ChangeType1
        {
            get;
            set;
        }
        /// <summary>
        /// Read ObjectName
        /// </summary>
        public string ObjectName
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for ObjectName
        /// </summary>
        public Brush ObjectName1
        {
            get;
            set;
        }
        /// <summary>
        /// Read DisplayName
        /// </summary>
        public string DisplayName
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for DisplayName
        /// </summary>
        public Brush DisplayName1
        {
            get;
            set;
        }
        /// <summary>
        /// Read Alias
        /// </summary>
        public string Alias
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for Alias
        /// </summary>
        public Brush Alias1
        {
            get;
            set;
        }
        /// <summary>
        /// Read Email
        /// </summary>
        public string Email
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for Email
        /// </summary>
        public Brush Email1
        {
            get;
            set;
        }
        /// <summary>
        /// Read RecipientType
        /// </summary>
        public string RecipientType
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for RecipientType
        /// </summary>
        public Brush RecipientType1
        {
            get;
            set;
        }
        /// <summary>
        /// Read GroupType
        /// </summary>
        public string GroupType
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for GroupType
        /// </summary>
        public Brush GroupType1
        {
            get;
            set;
        }
        /// <summary>
        /// Read ManagedBy
        /// </summary>
        public string ManagedBy
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for ManagedBy
        /// </summary>
        public Brush ManagedBy1
        {
            get;
            set;
        }
        /// <summary>
        /// Read Created
        /// </summary>
        public string Created
        {
            // Created and Modified are strings in this class. They are not DateTime as in
            // CallG4Class, so they sort as text and default to null.
            get;
            set;
        }
        /// <summary>
        /// Brush for Created
        /// </summary>
        public Brush Created1
        {
            get;
            set;
        }
        /// <summary>
        /// Read Modified
        /// </summary>
        public string Modified
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for Modified
        /// </summary>
        public Brush Modified1
        {
            get;
            set;
        }
    }
    /// <summary>
    /// Listview columns class
    /// </summary>
    public class CallG2Class
    {
        /// <summary>
        /// Call Distribution Group Reports - Detailed Report
        /// </summary>
        public CallG2Class()
        {
            // Only seven columns exist here. Each address row repeats the group's name columns
            // next to one EmailAddressType and EmailAddress pair.
            ReportInstanceDateTime1 = new SolidColorBrush(Colors.Transparent); ChangeType1 = new SolidColorBrush(Colors.Transparent); ObjectName1 = new SolidColorBrush(Colors.Transparent); DisplayName1 = new SolidColorBrush(Colors.Transparent); Alias1 = new SolidColorBrush(Colors.Transparent); EmailAddressType1 = new SolidColorBrush(Colors.Transparent); EmailAddress1 = new SolidColorBrush(Colors.Transparent);
        }
        /// <summary>
        /// Read ReportInstanceDateTime
        /// </summary>
        public string ReportInstanceDateTime
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for ReportInstanceDateTime
        /// </summary>
        public Brush ReportInstanceDateTime1
        {
            get;
            set;
        }
        /// <summary>
        /// Read ChangeType
        /// </summary>
        public string ChangeType
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for ChangeType
        /// </summary>
        public Brush ChangeType1
        {
            get;
            set;
        }
        /// <summary>
        /// Read ObjectName
        /// </summary>
        public string ObjectName
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for ObjectName
        /// </summary>
        public Brush ObjectName1
        {
            get;
            set;
        }
        /// <summary>
        /// Read DisplayName
        /// </summary>
        public string DisplayName
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for DisplayName
        /// </summary>
        public Brush DisplayName1
        {
            get;
            set;
        }
        /// <summary>
        /// Read Alias
        /// </summary>
        public string Alias
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for Alias
        /// </summary>
        public Brush Alias1
        {
            get;
            set;
        }
        /// <summary>
        /// Read EmailAddressType
        /// </summary>
        public string EmailAddressType
        {
            // This is stored as text. An unset value is null.
            get;
            set;
        }
        /// <summary>
        /// Brush for EmailAddressType
        /// </summary>
        public Brush EmailAddressType1
        {
            get;
            set;
        }
        /// <summary>
        /// Read EmailAddress
        /// </summary>
        public string EmailAddress
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for EmailAddress
        /// </summary>
        public Brush EmailAddress1
        {
            get;
            set;
        }
    }
    /// <summary>
    /// Listview columns class
    /// </summary>
    public class CallG4Class
    {
        /// <summary>
        /// Call Groups Created, Deleted and Modified Report
        /// </summary>
        public CallG4Class()
        {
            // This constructor covers the change report columns. CreatedDate and ModifiedDate are
            // DateTime values with brushes like the string columns, and every brush starts
            // transparent.
            ReportInstanceDateTime1 = new SolidColorBrush(Colors.Transparent); ChangeType1 = new SolidColorBrush(Colors.Transparent); GroupName1 = new SolidColorBrush(Colors.Transparent); Identity1 = new SolidColorBrush(Colors.Transparent); DisplayName1 = new SolidColorBrush(Colors.Transparent); RecipientType1 = new SolidColorBrush(Colors.Transparent); RecipientTypeDetails1 = new SolidColorBrush(Colors.Transparent); Notes1 = new SolidColorBrush(Colors.Transparent); CreatedDate1 = new SolidColorBrush(Colors.Transparent); ModifiedDate1 = new SolidColorBrush(Colors.Transparent);
        }
        /// <summary>
        /// Read ReportInstanceDateTime
        /// </summary>
        public string ReportInstanceDateTime
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for ReportInstanceDateTime
        /// </summary>
        public Brush ReportInstanceDateTime1
        {
            get;
            set;
        }
        /// <summary>
        /// Read ChangeType
        /// </summary>
        public string ChangeType
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for ChangeType
        /// </summary>
        public Brush ChangeType1
        {
            get;
            set;
        }
        /// <summary>
        /// Read GroupName
        /// </summary>
        public string GroupName
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for GroupName
        /// </summary>
        public Brush GroupName1
        {
            get;
            set;
        }
        /// <summary>
        /// Read Identity
        /// </summary>
        public string Identity
        {
            // Identity is kept next to GroupName as a separate text column, so the two can differ
            // within one row.
            get;
            set;
        }
        /// <summary>
        /// Brush for Identity
        /// </summary>
        public Brush Identity1
        {
            get;
            set;
        }
        /// <summary>
        /// Read DisplayName
        /// </summary>
        public string DisplayName
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for DisplayName
        /// </summary>
        public Brush DisplayName1
        {
            get;
            set;
        }

        /// <summary>
        /// Read RecipientType
        /// </summary>
        public string RecipientType
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for RecipientType
        /// </summary>
        public Brush RecipientType1
        {
            get;
            set;
        }
        /// <summary>
        /// Read RecipientTypeDetails
        /// </summary>
        public string RecipientTypeDetails
        {
            get;
            set;
        }
        /// <summary>
        /// Brush for RecipientTypeDetails
        /// </summary>
        public Brush RecipientTypeDetails1
        {
            get;
            set;
        }
        /// <summary>
        /// Read Notes
        /// </summary>
        public string Notes
        {
            // Notes is free text. An unset value is null.
            get;
            set;
        }
        /// <summary>
        /// Brush for Notes
        /// </summary>
        public Brush Notes1
        {
            get;
            set;
        }
        /// <summary>
        /// Read CreatedDate
        /// </summary>
        public DateTime CreatedDate
        {
            // DateTime is a value type, so an unassigned CreatedDate holds DateTime.MinValue
            // rather than null. Treat that value as "not set" when reading rows.
            get;
            set;
        }
        /// <summary>
        /// Brush for CreatedDate
        /// </summary>
        public Brush CreatedDate1
        {
            // This brush pairs with CreatedDate and is set to transparent in the constructor, like
            // every other brush.
            get;
            set;
        }
        /// <summary>
        /// Read ModifiedDate
        /// </summary>
        public DateTime ModifiedDate
        {
            // As with CreatedDate, an unassigned value holds DateTime.MinValue, and nothing here
            // enforces that ModifiedDate is on or after CreatedDate.
            get;
            set;
        }
        /// <summary>
        /// Brush for ModifiedDate
        /// </summary>
        public Brush ModifiedDate1
        {
            get;
            set;
        }
    }
}
