/*
 * Maps a report category, a report identifier and a table name to the ordered list of bracketed
 * column headers used for that report table. The category picks one of eight groups, a switch on
 * the identifier inside that group picks the report, and the table name then picks which of the
 * report's tables is meant. Some reports ignore the table name, and one category ignores the
 * identifier as well. Any combination that matches nothing returns null, so callers must treat
 * null as "no known columns". Every comparison is exact and case-sensitive, and the method keeps
 * no state between calls.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Net.Http;
using System.Net.Http.Headers;


namespace IxneVio
{
    public partial class ExchgScheduler : Form
    {
        /// <summary>
        /// Builds the header list for one table by three nested lookups: category, then report
        /// identifier, then table name. The first matching category branch is the only one tested,
        /// because the branches form a single else-if chain. For example, ("MailUserEmail", "MU3",
        /// "MailUser") enters the first branch, reaches the MB3/MU3 case and returns the three
        /// names Alias, Email Address Type and Email Address. Unknown categories, identifiers or
        /// table names leave the result null. Each call allocates new arrays, so a caller can
        /// change the returned array without affecting later calls.
        /// </summary>
        private string[] GetFieldsForRecipientTableName(string strTableName, string ReportId, string ReportCategory)
        {
            // Starts as null and stays null unless some branch assigns it. The final return hands
            // it back unchanged, so null is the signal for an unsupported combination.
            string[] Headers = null;
            // The body only compares strings and builds array literals. The handler still records
            // any exception to the error log and lets the method fall through to return whatever
            // the result held at that point.
            try
            {
                // Each category is accepted under two spellings, such as "Mailbox" and "mailbox1".
                // String equality here is ordinal and case-sensitive, so "mailbox" or "MAILBOX"
                // falls through every branch and yields null. A null category also matches
                // nothing, without throwing.
                if (ReportCategory == "Mailbox" || ReportCategory == "mailbox1" || ReportCategory == "MailUser" || ReportCategory == "users1" || ReportCategory == "MailItem" || ReportCategory == "mailitem1")
                {
                    // A null or unlisted identifier reaches the default case and leaves the result
                    // null. Paired labels such as MB1 and MU1 share one body, so a mailbox report
                    // and its mail-user counterpart get the same columns when their table names
                    // line up.
                    switch (ReportId)
                    {
                        // The MB1/MU1 report returns the same 27 contact-style columns whichever
                        // table name is given, including null, because both arms of the test
                        // assign an identical list.
                        case "MB1":
                        case "MU1":
                            if (strTableName == "MailboxGeneral")
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[Initials]", "[Office]", "[Manager]", "[Assistant Name]", "[Department]", "[Company]", "[Phone]", "[Home Phone]", "[Mobile Phone]", "[Fax]", "[Pager]", "[Other Home Phone]", "[Other Mobile Phone]", "[Other Fax]", "[E-mail]", "[Notes]", "[Web Page]", "[Street Address]", "[State or Province]", "[Postal Code]", "[Post Office Box]", "[City]", "[Country or Region]" };
                            else
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[Initials]", "[Office]", "[Manager]", "[Assistant Name]", "[Department]", "[Company]", "[Phone]", "[Home Phone]", "[Mobile Phone]", "[Fax]", "[Pager]", "[Other Home Phone]", "[Other Mobile Phone]", "[Other Fax]", "[E-mail]", "[Notes]", "[Web Page]", "[Street Address]", "[State or Province]", "[Postal Code]", "[Post Office Box]", "[City]", "[Country or Region]" };
                            break;
                        // The MB2/MU2 report also ignores the table name in practice: both arms
                        // give the same six names, ending with the Created and Modified columns.
                        case "MB2":
                        case "MU2":
                            if (strTableName == "MailboxGeneral")
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[Created]", "[Modified]" };
                            else
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[Created]", "[Modified]" };
                            break;
                        // The MB3/MU3 report uses two independent tests, but the table names they
                        // check are different, so at most one assigns. A general table gets the
                        // four name columns, and an email table gets alias, address type and
                        // address. Any other table name returns null.
                        case "MB3":
                        case "MU3":
                            if (strTableName == "MailboxGeneral" || strTableName == "MailUserGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]" };
                            }
                            if (strTableName == "MailboxEmail" || strTableName == "MailUserEmail")
                            {
                                Headers = new string[] { "[Alias]", "[Email Address Type]", "[Email Address]" };
                            }
                            break;
                        // The MB4/MU4 report has three distinct lists. The general tables share
                        // four name columns. "MailboxQuota" gets a 20-column settings list.
                        // "MailUserExSettings" gets 10 columns: the quota list without retention,
                        // home server, storage-limit and deletion columns, which do not appear in
                        // the mail-user table.
                        case "MB4":
                        case "MU4":
                            if (strTableName == "MailboxGeneral" || strTableName == "MailUserGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]" };
                            }
                            else if (strTableName == "MailboxQuota")
                                Headers = new string[] { "[Alias]", "[Managed Folder Mailbox Policy]", "[Retention Start Date]", "[Retention End Date]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]", "[Home Server]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]", "[Deleted Item Retention Settings]", "[Keep Deleted Item For (days)]", "[Forwarding Address To]", "[Give Send On Behalf Of Permission To]", "[Do Not Permanently Delete Items]", "[Deliver Messages To Both Forwarding Address And Mailbox]", "[Recipient Limits]" };
                            else if (strTableName == "MailUserExSettings")
                                Headers = new string[] { "[Alias]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]", "[Forwarding Address To]", "[Give Send On Behalf Of Permission To]", "[Deliver Messages To Both Forwarding Address And Mailbox]", "[Recipient Limits]" };
                            break;
                        // The MB5/MU5 report narrows the settings table to the alias plus the
                        // outgoing and incoming size limits. Either the mailbox quota table or the
                        // mail-user settings table produces the same three names.
                        case "MB5":
                        case "MU5":
                            if (strTableName == "MailboxGeneral" || strTableName == "MailUserGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]" };
                            }
                            else if (strTableName == "MailboxQuota" || strTableName == "MailUserExSettings")
                            {
                                Headers = new string[] { "[Alias]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]" };
                            }
                            break;
                        // The MB6/MU6 report keeps the four name columns for general tables. For
                        // the settings tables it returns the alias plus the accept, reject and
                        // authenticated-sender columns, which are a subset of the MB4 quota list.
                        case "MB6":
                        case "MU6":
                            if (strTableName == "MailboxGeneral" || strTableName == "MailUserGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]" };
                            }
                            else if (strTableName == "MailboxQuota" || strTableName == "MailUserExSettings")
                            {
                                Headers = new string[] { "[Alias]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]" };
                            }
                            break;
                        // The MB7 report has no mail-user twin, so only mailbox table names are
                        // checked. The quota table returns the alias with the managed folder
                        // policy and the retention start and end dates. "MailUserGeneral" gives
                        // null here.
                        case "MB7":
                            if (strTableName == "MailboxGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]" };
                            }
                            else if (strTableName == "MailboxQuota")
                            {
                                Headers = new string[] { "[Alias]", "[Managed Folder Mailbox Policy]", "[Retention Start Date]", "[Retention End Date]" };
                            }
                            break;
                        // The MB8 report returns the storage-related part of the quota columns for
                        // the quota table: home server, the three KB thresholds and the
                        // deleted-item retention settings. The general table still gets the four
                        // name columns.
                        case "MB8":
                            if (strTableName == "MailboxGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]" };
                            }
                            else if (strTableName == "MailboxQuota")
                            {
                                Headers = new string[] { "[Alias]", "[Home Server]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]", "[Deleted Item Retention Settings]", "[Keep Deleted Item For (days)]", "[Do Not Permanently Delete Items]" };
                            }
                            break;
                        // The MB9 report returns the delivery-related quota columns: forwarding
                        // address, send-on-behalf permission, deliver-to-both and recipient
                        // limits, each after the alias.
                        case "MB9":
                            if (strTableName == "MailboxGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]" };
                            }
                            else if (strTableName == "MailboxQuota")
                            {
                                Headers = new string[] { "[Alias]", "[Forwarding Address To]", "[Give Send On Behalf Of Permission To]", "[Deliver Messages To Both Forwarding Address And Mailbox]", "[Recipient Limits]" };
                            }
                            break;
                        // The MB10 report pairs the general name columns with a permissions table
                        // of six columns: user, type, permission, inheritance flag, state and
                        // inheritance type. Any other table name, including "MailboxQuota", yields
                        // null.
                        case "MB10":
                            if (strTableName == "MailboxGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]" };
                            }
                            else if (strTableName == "MailboxPermission")
                            {
                                Headers = new string[] { "[User]", "[Type]", "[Permission]", "[Inherited]", "[State]", "[Inheritance Type]" };
                            }
                            break;
                        // MB11 and MU7 share a three-column list (object name, display name and
                        // alias). It is only returned for the quota or mail-user settings table,
                        // and the general tables give null for this report.
                        case "MB11":
                        case "MU7":
                            if (strTableName == "MailboxQuota" || strTableName == "MailUserExSettings")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[Alias]" };
                            }
                            break;
                        // The MB12 report returns the same three identity columns as MB11, but
                        // only for the mailbox quota table. "MailUserExSettings" is not accepted.
                        case "MB12":
                            if (strTableName == "MailboxQuota")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[Alias]" };
                            }
                            break;
                        // The MB13 report puts the identity columns and the quota thresholds in
                        // one table. "MailboxQuota" returns eight names in a single list, with no
                        // separate general table.
                        case "MB13":
                            if (strTableName == "MailboxQuota")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[Home Server]", "[Mailbox Plan]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]" };
                            }
                            break;
                        // The MB14 report uses an if followed by a separate if/else-if chain. For
                        // "MailboxGeneral" the first test assigns five names. The chain then
                        // checks "MailboxQuota" and "MailboxSize", neither matches, and the five
                        // names stand. The quota table gets six columns and the size table gets
                        // 11.
                        case "MB14":
                            if (strTableName == "MailboxGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]" };
                            }
                            if (strTableName == "MailboxQuota")
                            {
                                Headers = new string[] { "[Alias]", "[Home Server]", "[Mailbox Plan]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]" };
                            }
                            else if (strTableName == "MailboxSize")
                            {
                                Headers = new string[] { "[Mailbox Type]", "[Database Name]", "[Total Size (KB)]", "[Total number of items]", "[Last Logon Time]", "[Last Logoff Time]", "[Deleted Items (KB)]", "[Storage Limits]", "[Total number of associated messages]", "[Total number of deleted items]", "[Last Logged On User Account]" };
                            }
                            break;
                        // The MB20 report has the same shape as MB14, except that the 11 size
                        // columns are returned for the "InactiveMailboxes" table instead of
                        // "MailboxSize". The general and quota lists are the same as in MB14.
                        case "MB20":
                            if (strTableName == "MailboxGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]" };
                            }
                            if (strTableName == "MailboxQuota")
                            {
                                Headers = new string[] { "[Alias]", "[Home Server]", "[Mailbox Plan]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]" };
                            }
                            else if (strTableName == "InactiveMailboxes")
                            {
                                Headers = new string[] { "[Mailbox Type]", "[Database Name]", "[Total Size (KB)]", "[Total number of items]", "[Last Logon Time]", "[Last Logoff Time]", "[Deleted Items (KB)]", "[Storage Limits]", "[Total number of associated messages]", "[Total number of deleted items]", "[Last Logged On User Account]" };
                            }
                            break;
                        // The MBL20 report returns its eight columns for any table name, because
                        // no table test guards the assignment. They combine identity, email
                        // address, logon and logoff times, and the created and modified dates.
                        case "MBL20":
                        Headers = new string[]{"[Object Name]", "[Display Name]", "[Alias]", "[Email Address]", "[Last Logon Time]", "[Last Logoff Time]", "[Created Date]", "[Modified Date]"}; 
                        break;

                        // The MB15 report pairs the five general columns with a four-column folder
                        // security table: folder name, path, account name and permission level.
                        case "MB15":
                            if (strTableName == "MailboxGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]" };
                            }
                            else if (strTableName == "MailboxFolderSecurity")
                            {
                                Headers = new string[] { "[Folder Name]", "[Folder Path]", "[Account Name]", "[Permission Level]" };
                            }
                            break;
                        // The MB16 report folds identity, email and quota thresholds into a single
                        // nine-column quota table. Only "MailboxQuota" is recognised.
                        case "MB16":
                            if (strTableName == "MailboxQuota")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[Alias]", "[Home Server]", "[Mailbox Plan]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]" };
                            }
                            break;
                        // The MB17 report returns nine folder property columns for
                        // "MailboxFolderProperties". They cover size, creation date, type, and
                        // item and deleted-item counts both for the folder alone and including its
                        // subfolders.
                        case "MB17":
                            if (strTableName == "MailboxGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]" };
                            }
                            else if (strTableName == "MailboxFolderProperties")
                            {
                                Headers = new string[] { "[Folder Name]", "[Folder Path]", "[Total Size (KB)]", "[Created Date]", "[Folder Type]", "[Items in Folder]", "[Deleted Items in Folder]", "[Items in Folder and Subfolders]", "[Deleted Items in Folder and Subfolders]" };
                            }
                            break;
                        // The MB18 report returns six attachment columns for
                        // "MailboxFolderAttachment": folder name and path, then the attachment's
                        // name, extension, path and last access time.
                        case "MB18":
                            if (strTableName == "MailboxGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]" };
                            }
                            else if (strTableName == "MailboxFolderAttachment")
                            {
                                Headers = new string[] { "[Folder Name]", "[Folder Path]", "[Attachment Name]", "[Attachment Extension]", "[Attachment Path]", "[Last Access Time]" };
                            }
                            break;
                        // The MB19 report returns the same 11 size columns as the MB14 size table,
                        // paired with the five general columns. The quota table is not listed here
                        // and gives null.
                        case "MB19":
                            if (strTableName == "MailboxGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]" };
                            }
                            else if (strTableName == "MailboxSize")
                            {
                                Headers = new string[] { "[Mailbox Type]", "[Database Name]", "[Total Size (KB)]", "[Total number of items]", "[Last Logon Time]", "[Last Logoff Time]", "[Deleted Items (KB)]", "[Storage Limits]", "[Total number of associated messages]", "[Total number of deleted items]", "[Last Logged On User Account]" };
                            }
                            break;
                        // Eight mail-item identifiers share one body. Any of the eight item tables
                        // listed (read, unread, deleted, high, low, junk, send-as and
                        // recover-deleted) returns the same 12 columns, and "MailboxGeneral"
                        // returns the five identity columns.
                        case "MI1":
                        case "MI2":
                        case "MI3":
                        case "MI4":
                        case "MI5":
                        case "MI6":
                        case "DMI3":
                        case "MI10":
                            if (strTableName == "MailboxGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]" };
                            }
                            else if (strTableName == "ReadMailItem" || strTableName == "UnreadMailItem" || strTableName == "DeletedMailItem" || strTableName == "HighMailItem" || strTableName == "LowMailItem" || strTableName == "JunkMailItem" || strTableName == "MailSendAs" || strTableName == "RecoverDeletedMailItem")
                            {
                                Headers = new string[] { "[Folder Name]", "[Folder Path]", "[From]", "[To]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]" };
                            }
                            break;
                        // The MI7/MI8 report returns ten columns for the external inbox and sent
                        // tables. They match the 12-column item list of the previous case without
                        // its folder name and folder path columns.
                        case "MI7":
                        case "MI8":
                            if (strTableName == "MailboxGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]" };
                            }
                            else if (strTableName == "ExternalInboxItem" || strTableName == "ExternalSentItem")
                            {
                                Headers = new string[] { "[From]", "[To]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]" };
                            }
                            break;
                        // The MI9 report returns 14 summary columns for "MailItemSummary".
                        // Mailbox-wide totals come first, followed by per-folder name, path,
                        // subfolder count and item counts.
                        case "MI9":
                            if (strTableName == "MailboxGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]" };
                            }
                            else if (strTableName == "MailItemSummary")
                            {
                                Headers = new string[] { "[Email Address]", "[Total number of folders]", "[Total number of items]", "[Total number of read items]", "[Total number of unread items]", "[Total number of appointments]", "[Total Number of tasks]", "[Total Number of contacts]", "[Folder name]", "[Folder path]", "[Number of Subfolders]", "[Number of items]", "[Number of read items]", "[Number of unread items]" };

                            }
                            break;
                        // The MI11 report only recognises "MailVolumeCountSentAndReceived". Its
                        // list holds 5 leading columns, 24 hourly columns from "00:00 to 00:59"
                        // through "23:00 to 23:59", and a final total, which gives 5 + 24 + 1 = 30
                        // names.
                        case "MI11":
                            if (strTableName == "MailVolumeCountSentAndReceived")
                            {
                                Headers = new string[] { "[Display Name]", "[E-mail Address]", "[Folder Path]", "[Folder Name]", "[Date]", "[00:00 to 00:59]", "[01:00 to 01:59]", "[02:00 to 02:59]", "[03:00 to 03:59]", "[04:00 to 04:59]", "[05:00 to 05:59]", "[06:00 to 06:59]", "[07:00 to 07:59]", "[08:00 to 08:59]", "[09:00 to 09:59]", "[10:00 to 10:59]", "[11:00 to 11:59]", "[12:00 to 12:59]", "[13:00 to 13:59]", "[14:00 to 14:59]", "[15:00 to 15:59]", "[16:00 to 16:59]", "[17:00 to 17:59]", "[18:00 to 18:59]", "[19:00 to 19:59]", "[20:00 to 20:59]", "[21:00 to 21:59]", "[22:00 to 22:59]", "[23:00 to 23:59]", "[Total Count]" };
                            }
                            break;
                        // MI12 and MI13 share a 21-column detail list for "MailItemDetails_2". It
                        // covers sender, recipient and Cc names and addresses, attachment name and
                        // size, and read state. The general table is not listed, so it gives null
                        // for these reports.
                        case "MI12":
                        case "MI13":
                            if (strTableName == "MailItemDetails_2")
                            {
                                Headers = new string[] { "[Email Address]", "[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[From Address]", "[To]", "[To Address]", "[Cc]", "[Cc Address]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Attachment Name]", "[Attachment Size (KB)]", "[Is Read]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]" };
                            }
                            break;
                        default:
                            break;
                    }
                }
                else if (ReportCategory == "DistributionGroup" || ReportCategory == "groups1" || ReportCategory == "MailContact" || ReportCategory == "contacts1")
                {
                    switch (ReportId)
                    {
                        // DG1/MC1 is the one pair whose two tables differ. The group table returns
                        // seven columns ending with group type and managed-by. The contact table
                        // returns ten, covering the recipient limit and the message format
                        // settings.
                        case "DG1":
                        case "MC1":
                            if (strTableName == "DistributionGroupGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[E-mail]", "[Recipient Type]", "[Group Type]", "[Managed By]" };
                            }
                            else if (strTableName == "MailContactGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[E-mail]", "[Recipient Type]", "[Max Recipient Per Message]", "[Use Mapi Rich Text Format]", "[Use Prefer Message Format]", "[Message Format]", "[Message Body Format]" };
                            }
                            break;
                        case "DG2":
                        case "MC2":
                            if (strTableName == "DistributionGroupGeneral" || strTableName == "MailContactGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[E-mail]", "[Created]", "[Modified]" };
                            }
                            break;
                        // DG3/MC3 accepts only the email tables for groups and contacts, giving
                        // five columns with the address type and address. A general table name
                        // returns null for this report.
                        case "DG3":
                        case "MC3":
                            if (strTableName == "DistributionGroupEmail" || strTableName == "MailContactEmail")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[Email Address Type]", "[Email Address]" };
                            }
                            break;
                        // DG4/MC4 returns a single combined list: identity, email, alias, the two
                        // size limits and the three sender restriction columns. DG5/MC5 and
                        // DG6/MC6 below split that list into its size part and its restriction
                        // part.
                        case "DG4":
                        case "MC4":
                            if (strTableName == "DistributionGroupGeneral" || strTableName == "MailContactGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[Alias]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]" };
                            }
                            break;
                        case "DG5":
                        case "MC5":
                            if (strTableName == "DistributionGroupGeneral" || strTableName == "MailContactGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]" };
                            }
                            break;
                        case "DG6":
                        case "MC6":
                            if (strTableName == "DistributionGroupGeneral" || strTableName == "MailContactGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]" };
                            }
                            break;
                        case "DG7":
                        case "MC7":
                            if (strTableName == "DistributionGroupGeneral" || strTableName == "MailContactGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[E-mail]" };
                            }
                            break;
                        // The DG8 report pairs a two-column general table with a seven-column
                        // member table. The member table starts with the member count and
                        // continues with each member's name, alias, email and company.
                        case "DG8":
                            if (strTableName == "DistributionGroupGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]" };
                            }
                            else if (strTableName == "DistributionGroupMember")
                            {
                                Headers = new string[] { "[Number of members]", "[Member Name]", "[First Name]", "[Last Name]", "[Alias]", "[E-mail]", "[Company]" };
                            }
                            break;
                        // The DG9 report only recognises the group general table, and returns the
                        // member join and depart restriction columns after the identity columns.
                        case "DG9":
                            if (strTableName == "DistributionGroupGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[E-mail]", "[Member Join Restriction]", "[Member Depart Restriction]" };
                            }
                            break;
                        default:
                            break;
                    }

                }
                else if (ReportCategory == "DIGActivity")
                {
                    switch (ReportId)
                    {
                        case "DIG1":
                            Headers = new string[] { "[Group Name]", "[Display Name]", "[Mail Address]", "[Subject]", "[From]", "[To]", "[Received Date ]", "[Sent Date]", "[Folder Name]", "[Folder Path]", "[Size(KB)]", "[HasAttachments]", "[Last Modified Date]", "[Last Modified By]" };
                            break;
                        case "DIG2":
                        case "DIG3":
                            Headers = new string[] { "[Group Name]", "[Folder Name]", "[Subject]", "[From]", "[To]", "[Received Date ]", "[Sent Date]", "[Folder Path]", "[Size(KB)]", "[HasAttachments]", "[Last Modified Date]", "[Last Modified By]" };
                            break;
                        default:
                            break;
                    }
                }
                else if (ReportCategory == "ResMBReports")
                {
                    Headers = new string[] { "[Display Name]", "[E-mail Address]", "[Distinguished Name]", "[Alias]", "[Identity]", "[ObjectType]", "[Recipient Type]", "[Session Index]", "[Current Date]", "[Context Login]" };
                }
                else if (ReportCategory == "PublicFolder" || ReportCategory == "publicfolders1")
                {
                    switch (ReportId)
                    {
                        case "PF1":
                            if (strTableName == "PublicFolderGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]", "[Folder Name]", "[Recipient Type]", "[Address ListMembership]" };
                            }
                            break;
                        case "PF2":
                            if (strTableName == "PublicFolderGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]", "[Folder Name]", "[Created]", "[Modified]" };
                            }
                            break;
                        case "PF3":
                            if (strTableName == "PublicFolderEmail")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[Folder Name]", "[E-mail Address Type]", "[E-mail Address]" };
                            }
                            break;
                        // The PF4 report uses two independent tests on distinct names, so only one
                        // can assign. The general table gets five identity columns, and the quota
                        // table gets seven folder quota columns including the maximum item size
                        // and age limit.
                        case "PF4":
                            if (strTableName == "PublicFolderGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]", "[Recipient Type]" };
                            }
                            if (strTableName == "PublicFolderQuota")
                                Headers = new string[] { "[Folder Name]", "[Folder Path]", "[Issue warning quota at (KB)]", "[Prohibit post quota at (KB)]", "[MaxItemSize]", "[Age Limit]", "[Keep Deleted Item For (days)]" };
                            break;
                        case "PF5":
                            if (strTableName == "PublicFolderGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]", "[Folder Name]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]", "[Forwarding Address To]", "[Give Send On Behalf Of Permission To]", "[Deliver Messages To Both Forwarding Address And Mailbox]" };
                            }
                            break;
                        case "PF6":
                            if (strTableName == "PublicFolderGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]", "[Folder Name]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]" };
                            }
                            break;
                        case "PF7":
                            if (strTableName == "PublicFolderGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]", "[Folder Name]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]" };
                            }
                            break;
                        case "PF8":
                            if (strTableName == "PublicFolderGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]", "[Folder Name]" };
                            }
                            break;
                        case "PF9":
                            if (strTableName == "PublicFolderGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]" };
                            }
                            else if (strTableName == "PublicFolderPermission")
                            {
                                Headers = new string[] { "[Folder Name]", "[Folder Path]", "[Permissions]" };
                            }
                            break;
                        // PF10 and PF11 share one body. The size table returns 11 columns covering
                        // owner and contact counts, total and deleted sizes in KB, item counts,
                        // and the created and modified times.
                        case "PF10":
                        case "PF11":
                            if (strTableName == "PublicFolderGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]" };
                            }
                            else if (strTableName == "PublicFolderSize")
                            {
                                Headers = new string[] { "[Folder Name]", "[Folder Path]", "[Owner Count]", "[Contact Count]", "[Total Size (KB)]", "[Total number of items]", "[Created Time]", "[Last Modified Time]", "[Deleted Items (KB)]", "[Total number of associated messages]", "[Total number of deleted items]" };
                            }
                            break;
                        case "PF12":
                            if (strTableName == "PublicFolderGeneral")
                            {
                                Headers = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]", "[Folder Name]", "[Folder Path]" };
                            }
                            break;
                        default:
                            break;
                    }
                }
                else if (ReportCategory == "Other" || ReportCategory == "mailboxstats1")
                {
                    switch (ReportId)
                    {
                        case "OT1":
                            if (strTableName == "OtherMailboxActivity")
                            {
                                Headers = new string[] { "[Tenant name]", "[Date]", "[Total number of active mailboxes]", "[Number of accounts created]", "[Number of accounts deleted]" };
                            }
                            break;
                        case "OT2":
                            if (strTableName == "OtherGroupActivity")
                            {
                                Headers = new string[] { "[Tenant name]", "[Date]", "[Group created]", "[Group deleted]" };
                            }
                            break;
                        case "OT3":
                            if (strTableName == "OtherMailboxUsage")
                            {
                                Headers = new string[] { "[Tenant name]", "[Date]", "[Total number of mailboxes]", "[Total number of inactive mailboxes]", "[Number of mailboxes exceeded warning size]", "[Number of mailboxes which uses less than 25% of its quota]" };
                            }
                            break;
                        // The OT4 report reports sizes in bytes rather than KB, as its column
                        // names show. It has 11 columns, from user name through the
                        // exceeded-warning flag.
                        case "OT4":
                            if (strTableName == "OtherMailboxDetailUsage")
                            {
                                Headers = new string[] { "[User name]", "[E-mail address]", "[Mailbox plan]", "[Tenant name]", "[Date]", "[Mailbox size (bytes)]", "[Current mailbox size (bytes)]", "[Percentage used]", "[Inactive]", "[Issue warning when exceeds (bytes)]", "[Exceeded warning quota]" };
                            }
                            break;
                        default:
                            break;
                    }
                }
                else if (ReportCategory == "License" || ReportCategory == "license1" || ReportCategory == "license2")
                {
                    switch (ReportId)
                    {
                        case "L1":
                        case "LI1":
                        case "LI5":
                        case "L5":
                            if (strTableName == "LicenseinfoOrganization_1")
                            {
                                Headers = new string[] { "[Sku Part Number]", "[Sku id]", "[License Id]", "[License Applies To]", "[Capability Status]", "[Active Units]", "[Consumed Units]", "[Suspended units]", "[Warning units]", "[Service Plan Name]", "[Service Plan Id]", "[Provisioning Status]", "[Service Applies To]" };
                            }
                            break;
                        case "L2":
                        case "LI2":
                        case "LI6":
                        case "L6":
                            if (strTableName == "LicenseinfoUsers_2")
                            {
                                Headers = new string[] { "[Display name]", "[First name]", "[Last name]", "[E-mail address]", "[Mobile Phone]", "[Department]", "[Licensed]", "[Sku Part Number]", "[Sku id]", "[Service Plan Name]", "[Provisioning Status]", "[Usage location]", "[SessionIndex]" };
                            }
                            break;
                        case "L3":
                        case "LI3":
                        case "LI7":
                        case "L7":
                            if (strTableName == "LicenseinfoUsersByLicense_1")
                            {
                                Headers = new string[] { "[Sku Part Number]", "[Sku id]", "[Service Plan Name]", "[Provisioning Status]", "[Display name]", "[First name]", "[Last name]", "[E-mail address]", "[Mobile Phone]", "[Department]", "[Licensed]", "[Usage location]", "[SessionIndex]" };
                            }
                            break;
                        case "L4":
                        case "LI4":
                        case "LI8":
                        case "L8":
                            if (strTableName == "LicenseCountbyLicenseType_1")
                            {
                                Headers = new string[] { "[Sku Part Number], [Service name]", "[Service status]", "[Assigned License Count]", "[SessionIndex]" };
                            }
                            break;
                        // The L11 group of identifiers returns its five group licence columns for
                        // any table name, because no table test guards the assignment.
                        case "L11":
                        case "LI11":
                        case "LI12":
                        case "L12":
                            Headers = new string[] { "[Group Name]", "[Group Address]", "[Service Plan Name]", "[Sku Part Number]", "[Total Count]" };
                            break;
                        default:
                            break;
                    }
                }
                else if (ReportCategory == "SecurityImpactReport" || ReportCategory == "ExchangeSecurityReport" || ReportCategory == "SharepointOneDriveReport")
                {
                    switch (ReportId)
                    {
                        // Four identifiers share the mailbox access list, which has seven columns
                        // describing who holds which access rights on a mailbox. It is only
                        // returned for the non-owner or shared mailbox access table names.
                        case "MNO1":
                        case "SMA1":
                        case "EMNO1":
                        case "ESMA1":
                            if (strTableName == "NonOwnerMailboxAccessReport_1" || strTableName == "SharedMailboxAccessReport_1")
                            {
                                Headers = new string[] { "[Mailbox Name]", "[Mailbox E-mail Address]", "[Identity]", "[User or Group Name]", "[Account Type]", "[User or Group E-mail Address]", "[Access Rights]" };
                            }
                            break;
                        // From here to the end of this switch no table name is checked. Each
                        // identifier pair or single identifier returns its list directly.
                        case "MSAP1":
                        case "SPSAP1":
                            Headers = new string[] { "[Personal Site Of (User)]", "[Personal Site Email]", "[Personal Site URL]", "[Site Admin Access]" };
                            break;
                        case "MODAP1":
                        case "SPODAP1":
                            Headers = new string[] { "[Personal Site Of (User)]", "[Personal Site Email]", "[Personal Site URL]", "[User or Group Name]", "[Email Address]", "[Type]", "[Permission Levels]" };
                            break;
                        // MOPU1 and MONPU1 return the same 21 user profile columns, ending with
                        // the last password change and the created and modified dates.
                        case "MOPU1":
                        case "MONPU1":
                            Headers = new string[] { "[Display Name]", "[First Name]", "[Last Name]", "[E-mail Address]", "[Identity]", "[Mobile Phone]", "[Fax]", "[Office]", "[Title]", "[Department]", "[Blackberry User]", "[Licensed]", "[Street Address]", "[Postal Code]", "[City]", "[State or Province]", "[Country or Region]", "[Usage Location]", "[Last Password Change]", "[Created Date]", "[Modified Date]" };
                            break;
                        // SR1 and SR2 differ only in their second column: the audit flag in SR1
                        // and the retention policy in SR2. SR3 returns four password-policy
                        // columns.
                        case "SR1":
                            Headers = new string[] { "[User Name]", "[IsAudit Enabled]", "[Alias]", "[Location]", "[Mail Address]", "[Account Disabled]", "[Created Date]", "[Modified Date]" };
                            break;
                        case "SR2":
                            Headers = new string[] { "[User Name]", "[Retention Policy]", "[Alias]", "[Location]", "[Mail Address]", "[Account Disabled]", "[Created Date]", "[Modified Date]" };
                            break;
                        case "SR3":
                            Headers = new string[] { "[User Name]", "[Strong Password Required]", "[Password Never Expires]", "[Mail Address]" };
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, under this method's name and the class's
                // module name. The exception is not rethrown, so callers see a normal return.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetFieldsForRecipientTableName()", ex.Message);
            }
            // Returns null for every unsupported category, identifier or table name. Otherwise it
            // returns a newly built array whose names keep their square brackets exactly as
            // written above.
            return Headers;
        }
    }
}
