/*
 * Maps a report category, a report identifier and a table name to the list of column names that
 * can be offered for a customized report, and switches the form between two ways of editing that
 * customization. GetFieldsForRecipientTableName runs the category through independent if-blocks,
 * each holding a switch on the report id, and most cases then test the table name before building
 * an array of names wrapped in square brackets. If a combination has no match, or an exception is
 * thrown, the lookup returns null. The two helper methods change which controls are visible.
 * SetCustomizeFieldsDiabled shows the text box in place of the list view, label and select-all
 * panel. SetCustomFieldPropertiesInitial brings the list view back, empties it and resets
 * CustomFields1.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using IxneVio;
using Pelvera.Office.Application.BusinessLogic;
using Pelvera.Office.Application.SharePoint;
using Pelvera.Office.Application.Logging;
using System.Security.Permissions;
using System.Resources;
using ManagerbyRules;
using Pelvera.Office.Application.Exchange;
using System.Security;
using MailSuite.Support;
using Pelvera.Office.Application.ExchangeOnline;
using O365Planning.Common;
using System.Windows;

using System.Windows.Controls;


using Microsoft.Exchange.WebServices.Data;
namespace IxneVio
{
    public partial class ManagerScheduler : System.Windows.Forms.Form
    {
        //Called when a user select Customize button
        private string[] GetFieldsForRecipientTableName(string strTableName, string ReportId,string ReportCategory)
        {
            // Stays null unless a matching category, id and table name assigns an array, so
            // callers get null rather than an empty array for an unknown combination.
            string[] strFields = null;

            // The body only compares strings and builds arrays; the catch below logs any
            // exception, and the method then returns whatever strFields held at that point.
            try
            {
                // Each kind of report is accepted under two category spellings, such as "Mailbox"
                // and "mailbox1". The == comparison is ordinal and case-sensitive, so "Mailbox"
                // matches but "MAILBOX" does not. Mailbox, mail-user and mail-item reports share
                // this one switch, so their report ids must stay distinct.
                if (ReportCategory == "Mailbox" || ReportCategory == "mailbox1" || ReportCategory == "MailUser" || ReportCategory == "users1" || ReportCategory == "MailItem" || ReportCategory == "mailitem1")
                {
                    // The report id picks the case; an id not listed in this switch leaves
                    // strFields unchanged. For example, ReportId "MB3" with table "MailboxEmail"
                    // yields three fields: Alias, Email Address Type and Email Address.
                    switch (ReportId)
                    {
                        // MB1 and MU1 share the full list of general properties, 27 names from
                        // Object Name through Country or Region.
                        case "MB1":
                        case "MU1":
                            // The if and else branches build the same 27 names, so for these two
                            // ids every table name, including MailUserGeneral or an unrelated
                            // name, gets the full list.
                            if (strTableName == "MailboxGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[Initials]", "[Office]", "[Manager]", "[Assistant Name]", 
                                                     "[Department]", "[Company]", "[Phone]", "[Home Phone]",  "[Mobile Phone]", "[Fax]", "[Pager]", "[Other Home Phone]", "[Other Mobile Phone]", "[Other Fax]",
                                                     "[E-mail]", "[Notes]", "[Web Page]",  "[Street Address]", "[State or Province]", "[Postal Code]", "[Post Office Box]", 
                                                     "[City]", "[Country or Region]" };
                            else
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[Initials]", "[Office]", "[Manager]", "[Assistant Name]", 
                                                     "[Department]", "[Company]", "[Phone]", "[Home Phone]",  "[Mobile Phone]", "[Fax]", "[Pager]", "[Other Home Phone]", "[Other Mobile Phone]", "[Other Fax]",
                                                     "[E-mail]", "[Notes]", "[Web Page]",  "[Street Address]", "[State or Province]", "[Postal Code]", "[Post Office Box]", 
                                                     "[City]", "[Country or Region]" };
                            break;
                        case "MB2":
                        case "MU2":
                            // As with MB1, both branches build the same six names, so MB2 and MU2
                            // return the identity fields plus Created and Modified whatever the
                            // table name.
                            if (strTableName == "MailboxGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[Created]", "[Modified]" };
                            else
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[Created]", "[Modified]" };
                            break;
                        case "MB3":
                        case "MU3":
                            // Two separate ifs rather than an if/else chain. The table names they
                            // test are all different, so at most one of them assigns, and a table
                            // outside these four leaves the result null.
                            if (strTableName == "MailboxGeneral" || strTableName == "MailUserGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]" };
                            if (strTableName == "MailboxEmail" || strTableName == "MailUserEmail")
                                strFields = new string[] { "[Alias]", "[Email Address Type]", "[Email Address]" };
                            break;
                        case "MB4":
                        case "MU4":
                            // Mailbox and mail-user tables diverge here. MailboxQuota gets 20
                            // names covering retention, quotas, delivery limits and forwarding.
                            // MailUserExSettings gets 10 names, a subset that drops the retention,
                            // server and quota entries.
                            if (strTableName == "MailboxGeneral" || strTableName == "MailUserGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]" };
                            else if (strTableName == "MailboxQuota")
                                strFields = new string[] { "[Alias]", "[Managed Folder Mailbox Policy]", "[Retention Start Date]", "[Retention End Date]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]","[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]", 
                                                                   "[Home Server]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]", 
                                                                   "[Deleted Item Retention Settings]", "[Keep Deleted Item For (days)]", 
                                                                   "[Forwarding Address To]", "[Give Send On Behalf Of Permission To]", "[Do Not Permanently Delete Items]", 
                                                                   "[Deliver Messages To Both Forwarding Address And Mailbox]", "[Recipient Limits]" };
                            else if (strTableName == "MailUserExSettings")
                                strFields = new string[] { "[Alias]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]",  
                                                                   "[Forwarding Address To]",   
                                                                   "[Give Send On Behalf Of Permission To]",  
                                                                   "[Deliver Messages To Both Forwarding Address And Mailbox]", "[Recipient Limits]" };
                            break;
                        case "MB5":    
                        case "MU5": 
                            // For MB5 and MU5 the quota or ex-settings table offers only Alias and
                            // the outgoing and incoming message size limits in KB, while the
                            // general tables offer the four name fields.
                            if (strTableName == "MailboxGeneral" || strTableName == "MailUserGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]" };
                            else if (strTableName == "MailboxQuota" || strTableName == "MailUserExSettings")
                                strFields = new string[] { "[Alias]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]" };
                            break;
                        case "MB6":
                        case "MU6":
                             // Same shape as MB5, but the second table offers the acceptance and
                             // rejection lists and the sender-authentication flag.
                             if (strTableName == "MailboxGeneral" || strTableName == "MailUserGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]" };
                            else if (strTableName == "MailboxQuota" || strTableName == "MailUserExSettings")
                                strFields = new string[] { "[Alias]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]" };
                            break;
                        case "MB7":
                            // MB7 checks only mailbox tables. A MailUserGeneral table name leaves
                            // the result null, and MailboxQuota yields Alias plus the managed
                            // folder policy and the retention start and end dates.
                            if (strTableName == "MailboxGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]" };
                            else if (strTableName == "MailboxQuota")
                                strFields = new string[] { "[Alias]", "[Managed Folder Mailbox Policy]", "[Retention Start Date]", "[Retention End Date]" };
                            break;
                        case "MB8":
                            // MailboxQuota for MB8 yields eight names: home server, the three KB
                            // quota thresholds and the deleted-item retention settings.
                            if (strTableName == "MailboxGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]" };
                            else if (strTableName == "MailboxQuota")
                                strFields = new string[] { "[Alias]", "[Home Server]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]", 
                                                               "[Deleted Item Retention Settings]", "[Keep Deleted Item For (days)]", 
                                                               "[Do Not Permanently Delete Items]" };
                            break;
                        case "MB9":
                            // MailboxQuota for MB9 yields the forwarding address, send-on-behalf
                            // permission, deliver-to-both flag and recipient limits, each with
                            // Alias.
                            if (strTableName == "MailboxGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]" };
                            else if (strTableName == "MailboxQuota")
                                strFields = new string[] { "[Alias]", "[Forwarding Address To]", 
                                                               "[Give Send On Behalf Of Permission To]", "[Deliver Messages To Both Forwarding Address And Mailbox]", "[Recipient Limits]"};
                            break;
                        case "MB10":
                            // MB10 pairs the general table with MailboxPermission, which has six
                            // permission columns: user, type, permission, inherited, state and
                            // inheritance type.
                            if (strTableName == "MailboxGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]" };
                            else if (strTableName == "MailboxPermission")
                                strFields = new string[] { "[User]", "[Type]", "[Permission]", "[Inherited]", "[State]", "[Inheritance Type]" };
                            break;
                        case "MB11":
                        case "MU7":
                            // MB11 and MU7 only recognize the quota or ex-settings table, giving
                            // the three identity columns. A general table name returns null for
                            // these ids.
                            if (strTableName == "MailboxQuota" || strTableName == "MailUserExSettings")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[Alias]" };
                            break;
                        case "MB12":
                            // MB12 accepts only MailboxQuota and returns the same three identity
                            // columns as MB11.
                            if (strTableName == "MailboxQuota")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[Alias]" };
                            break;
                        case "MB13":
                            // MB13 folds the identity columns into the quota table, giving eight
                            // names, so no general table is needed for this id.
                            if (strTableName == "MailboxQuota")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[Home Server]", "[Mailbox Plan]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]" };
                            break;
                        case "MB14":
                            // A standalone if is followed by a separate if/else-if chain. For
                            // "MailboxGeneral" neither test in the chain matches, so the five
                            // general names set here are kept. "MailboxSize" yields 11 size and
                            // logon columns.
                            if (strTableName == "MailboxGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]"};
                            if (strTableName == "MailboxQuota")
                                strFields = new string[] { "[Alias]", "[Home Server]", "[Mailbox Plan]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]" };
                            else if (strTableName == "MailboxSize")
                                strFields = new string[] {  "[Mailbox Type]", "[Database Name]", "[Total Size (KB)]", "[Total number of items]", "[Last Logon Time]", "[Last Logoff Time]",
                                                               "[Deleted Items (KB)]", "[Storage Limits]", "[Total number of associated messages]", "[Total number of deleted items]", 
                                                               "[Last Logged On User Account]" };
                            break;
                        case "MB20":
                            if (strTableName == "MailboxGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]"};
                            // MB20 has the same structure as MB14, but the size and logon columns
                            // come from the "InactiveMailboxes" table rather than "MailboxSize".
                            if (strTableName == "MailboxQuota")
                                strFields = new string[] { "[Alias]", "[Home Server]", "[Mailbox Plan]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]" };
                            else if (strTableName == "InactiveMailboxes")
                                strFields = new string[] { "[Mailbox Type]", "[Database Name]", "[Total Size (KB)]", "[Total number of items]", "[Last Logon Time]", "[Last Logoff Time]", "[Deleted Items (KB)]", "[Storage Limits]", "[Total number of associated messages]", "[Total number of deleted items]", "[Last Logged On User Account]" };
                            break;

                        case "MBL20":
                          // MBL20 never reads strTableName, so any table name, including null,
                          // returns these eight names.
                          strFields = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[Email Address]", "[Last Logon Time]", "[Last Logoff Time]", "[Created Date]", "[Modified Date]" };
                            break;
                        case "MB15":
                            // MailboxFolderSecurity for MB15 gives four columns per folder: name,
                            // path, account and permission level.
                            if (strTableName == "MailboxGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]" };
                            else if (strTableName == "MailboxFolderSecurity")
                                strFields = new string[] { "[Folder Name]", "[Folder Path]", "[Account Name]", "[Permission Level]" };
                            break;
                        case "MB16":
                            // MB16 accepts only MailboxQuota and returns nine names, combining
                            // identity, E-mail and the quota thresholds.
                            if (strTableName == "MailboxQuota")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[Alias]", "[Home Server]", "[Mailbox Plan]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]" };
                            break;
                        case "MB17":
                            // MailboxFolderProperties for MB17 yields nine folder columns, with
                            // item and deleted-item counts both for the folder alone and including
                            // subfolders.
                            if (strTableName == "MailboxGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]" };
                            else if (strTableName == "MailboxFolderProperties")
                                strFields = new string[] { "[Folder Name]", "[Folder Path]", "[Total Size (KB)]", "[Created Date]", "[Folder Type]", "[Items in Folder]", "[Deleted Items in Folder]", "[Items in Folder and Subfolders]", "[Deleted Items in Folder and Subfolders]" };
                            break;
                        case "MB18":
                            // MailboxFolderAttachment for MB18 yields six columns per attachment,
                            // including its extension, path and last access time.
                            if (strTableName == "MailboxGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]" };
                            else if (strTableName == "MailboxFolderAttachment")
                                strFields = new string[] { "[Folder Name]", "[Folder Path]", "[Attachment Name]", "[Attachment Extension]", "[Attachment Path]", "[Last Access Time]" };
                            break;
                        case "MB19":
                            // MB19 offers the same 11 MailboxSize columns as MB14, but without a
                            // quota table.
                            if (strTableName == "MailboxGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]" };
                            else if (strTableName == "MailboxSize")
                                strFields = new string[] { "[Mailbox Type]", "[Database Name]", "[Total Size (KB)]", "[Total number of items]", "[Last Logon Time]", "[Last Logoff Time]", "[Deleted Items (KB)]", "[Storage Limits]", "[Total number of associated messages]", "[Total number of deleted items]", "[Last Logged On User Account]" };
                            break;
                        case "MI1":
                        case "MI2":
                        case "MI3":
                        case "MI4":
                        case "MI5":
                        case "MI6":
                        case "MI12":
                        case "MI13":
                            // Eight MI ids share this mapping. Any of the six item tables (read,
                            // unread, deleted, high, low, junk) gets the same 12 item columns.
                            // MailItemDetails_2 gets 22, adding addresses, Cc, attachment details,
                            // Is Read and SessionIndex.
                            if (strTableName == "MailboxGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]" };
                            else if (strTableName == "ReadMailItem" || strTableName == "UnreadMailItem" || strTableName == "DeletedMailItem" || strTableName == "HighMailItem" || strTableName == "LowMailItem" || strTableName == "JunkMailItem")
                                strFields = new string[] { "[Folder Name]", "[Folder Path]", "[From]", "[To]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]" };
                            else if (strTableName == "MailItemDetails_2")
                                strFields = new string[] { "[Email Address]", "[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[From Address]", "[To]", "[To Address]", "[Cc]", "[Cc Address]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Attachment Name]", "[Attachment Size (KB)]", "[Is Read]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]","[SessionIndex]" };
                            break;
                        case "MI7":
                        case "MI8":
                            // MI7 and MI8 use the external inbox or sent-item tables, which have
                            // 10 item columns and no folder name or path.
                            if (strTableName == "MailboxGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]" , "[E-mail]", "[First Name]", "[Last Name]" };
                            else if (strTableName == "ExternalInboxItem" || strTableName == "ExternalSentItem")
                                strFields = new string[] { "[From]", "[To]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]" };
                            break;
                        case "MI9":
                            // MailItemSummary for MI9 has 14 columns: mailbox-wide totals first,
                            // then folder name, path and per-folder counts.
                            if (strTableName == "MailboxGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]" , "[E-mail]", "[First Name]", "[Last Name]" };
                            else if (strTableName == "MailItemSummary")
                                strFields = new string[] { "[Email Address]", "[Total number of folders]", "[Total number of items]", "[Total number of read items]", "[Total number of unread items]", "[Total number of appointments]", "[Total Number of tasks]", "[Total Number of contacts]", "[Folder name]", "[Folder path]", "[Number of Subfolders]", "[Number of items]", "[Number of read items]", "[Number of unread items]" };
                            break;
                        case "MI11":
                            // MI11 recognizes one table only. Its 30 columns are display name,
                            // address, folder path, folder name and date, then 24 hourly buckets
                            // from 00:00 to 23:59, then Total Count.
                            if (strTableName == "MailVolumeCountSentAndReceived")
                                strFields = new string[] { "[Display Name]", "[E-mail Address]", "[Folder Path]", "[Folder Name]", "[Date]", "[00:00 to 00:59]", "[01:00 to 01:59]", "[02:00 to 02:59]", "[03:00 to 03:59]", "[04:00 to 04:59]", "[05:00 to 05:59]", "[06:00 to 06:59]", "[07:00 to 07:59]", "[08:00 to 08:59]", "[09:00 to 09:59]", "[10:00 to 10:59]", "[11:00 to 11:59]", "[12:00 to 12:59]", "[13:00 to 13:59]", "[14:00 to 14:59]", "[15:00 to 15:59]", "[16:00 to 16:59]", "[17:00 to 17:59]", "[18:00 to 18:59]", "[19:00 to 19:59]", "[20:00 to 20:59]", "[21:00 to 21:59]", "[22:00 to 22:59]", "[23:00 to 23:59]", "[Total Count]" };
                            break;
                    }
                }
                // This is an independent if rather than an else-if, but its category strings
                // differ from every string in the first block, so at most one category block runs
                // for a given call. Distribution groups and mail contacts share one switch, with
                // the DG and MC ids paired.
                if (ReportCategory == "DistributionGroup" || ReportCategory == "groups1" || ReportCategory == "MailContact" || ReportCategory == "contacts1")
                {
                    switch (ReportId)
                    {
                        case "DG1":
                        case "MC1":
                            // For DG1/MC1 the table name decides which list is returned. The group
                            // table gives seven names, ending with Group Type and Managed By. The
                            // contact table gives ten, ending with four message-format settings.
                            if (strTableName == "DistributionGroupGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[E-mail]", "[Recipient Type]", "[Group Type]", 
                                                                "[Managed By]" };
                            else if (strTableName == "MailContactGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[E-mail]", "[Recipient Type]", "[Max Recipient Per Message]", 
                                                                "[Use Mapi Rich Text Format]", "[Use Prefer Message Format]", "[Message Format]", "[Message Body Format]" };
                            break;
                        case "DG2":
                        case "MC2":
                            // From DG2 to DG7 each pair returns one list for either the group or
                            // the contact general table, so the id alone sets the columns.
                            if (strTableName == "DistributionGroupGeneral" || strTableName == "MailContactGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[E-mail]", "[Created]", "[Modified]" };
                            break;
                        case "DG3":
                        case "MC3":
                            // DG3 and MC3 read the Email tables instead of the General ones, so a
                            // General table name returns null for these ids.
                            if (strTableName == "DistributionGroupEmail" || strTableName == "MailContactEmail")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[Email Address Type]", "[Email Address]" };
                            break;
                        case "DG4":
                        case "MC4":
                            if (strTableName == "DistributionGroupGeneral" || strTableName == "MailContactGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[Alias]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]",
                                                                "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]" };
                            break;
                        case "DG5":
                        case "MC5":
                            if (strTableName == "DistributionGroupGeneral" || strTableName == "MailContactGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]" };
                            break;
                        case "DG6":
                        case "MC6":
                            if (strTableName == "DistributionGroupGeneral" || strTableName == "MailContactGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]" };
                            break;
                        case "DG7":
                        case "MC7":
                            if (strTableName == "DistributionGroupGeneral" || strTableName == "MailContactGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[E-mail]" };
                            break;
                        case "DG8":
                            // The DG8 member table starts with "[Number of members]" and then
                            // lists per-member name, alias, address and company columns.
                            if (strTableName == "DistributionGroupGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]"  };
                            else if (strTableName == "DistributionGroupMember")
                                strFields = new string[] { "[Number of members]", "[Member Name]", "[First Name]", "[Last Name]",  "[Alias]", "[E-mail]", "[Company]" };
                            break;
                        case "DG9":
                            // DG9 offers only the general table, adding the member join and depart
                            // restriction settings.
                            if (strTableName == "DistributionGroupGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[E-mail]", "[Member Join Restriction]", "[Member Depart Restriction]" };
                            break;
                    }
                }
                // Public folders are accepted under two category spellings. Here the identity
                // columns use "[Alias name]" and "[E-mail address]", spelled differently from the
                // mailbox lists.
                if (ReportCategory == "PublicFolder" || ReportCategory == "publicfolders1")
                {
                    switch (ReportId)
                    {
                        case "PF1":
                            // PF1 adds Recipient Type and Address ListMembership to the public
                            // folder identity columns.
                            if (strTableName == "PublicFolderGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]", "[Folder Name]", "[Recipient Type]", 
                                                                "[Address ListMembership]" };
                            break;
                        case "PF2":
                            if (strTableName == "PublicFolderGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]", 
                                                                "[Folder Name]", "[Created]", "[Modified]" };
                            break;
                        case "PF3":
                            // PF3 reads the PublicFolderEmail table, which gives one row per
                            // address type and address, together with the folder identity.
                            if (strTableName == "PublicFolderEmail")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[Folder Name]", "[E-mail Address Type]", 
                                                                "[E-mail Address]" };
                            break;
                        case "PF4":
                            // For PF4 the general table gives identity and recipient type, and
                            // PublicFolderQuota gives seven folder limits: the warning and post
                            // quotas, item size, age limit and deleted-item retention days.
                            if (strTableName == "PublicFolderGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]", 
                                                                "[Recipient Type]" };
                            else if (strTableName == "PublicFolderQuota")
                                strFields = new string[] { "[Folder Name]", "[Folder Path]", "[Issue warning quota at (KB)]", "[Prohibit post quota at (KB)]", 
                                                 "[MaxItemSize]", "[Age Limit]", "[Keep Deleted Item For (days)]" };
                            break;
                        case "PF5":
                            // PF5 folds the size limits, acceptance lists and forwarding settings
                            // into a single 13-column general list.
                            if (strTableName == "PublicFolderGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]", 
                                                                "[Folder Name]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]", 
                                                                "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]",  
                                                                "[Forwarding Address To]",   
                                                                "[Give Send On Behalf Of Permission To]",  
                                                                "[Deliver Messages To Both Forwarding Address And Mailbox]" };
                            break;
                        case "PF6":
                            if (strTableName == "PublicFolderGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]", 
                                                                "[Folder Name]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]" };
                            break;
                        case "PF7":
                            if (strTableName == "PublicFolderGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]", 
                                                                "[Folder Name]", 
                                                                "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]" };
                            break;
                        case "PF8":
                            if (strTableName == "PublicFolderGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]", 
                                                                "[Folder Name]" };
                            break;
                        case "PF9":
                            // PublicFolderPermission for PF9 has three columns: folder name, path
                            // and a single Permissions column.
                            if (strTableName == "PublicFolderGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]" };
                            else if (strTableName == "PublicFolderPermission")
                                strFields = new string[] { "[Folder Name]", "[Folder Path]", "[Permissions]" };
                            break;

                        case "PF10":
                        case "PF11":
                            // PF10 and PF11 share an 11-column size table with owner and contact
                            // counts, size in KB, item counts and timestamps.
                            if (strTableName == "PublicFolderGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]" };
                            else if (strTableName == "PublicFolderSize")
                                strFields = new string[] { "[Folder Name]", "[Folder Path]", "[Owner Count]", "[Contact Count]", "[Total Size (KB)]", "[Total number of items]", "[Created Time]", 
                                                                "[Last Modified Time]", "[Deleted Items (KB)]", "[Total number of associated messages]", "[Total number of deleted items]" };
                            break;
                        case "PF12":
                            // PF12 returns identity plus folder name and path, and only for the
                            // general table.
                            if (strTableName == "PublicFolderGeneral")
                                strFields = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]", "[Folder Name]", "[Folder Path]" };
                            break;
                    }
                }
                // Tenant-level statistics. Each OT id recognizes exactly one table name, and any
                // other name returns null.
                if (ReportCategory == "Other" || ReportCategory == "mailboxstats1")
                {
                    switch (ReportId)
                    {
                        case "OT1":
                            if (strTableName == "OtherMailboxActivity")
                                strFields = new string[] { "[Tenant name]", "[Date]", "[Total number of active mailboxes]", "[Number of accounts created]", "[Number of accounts deleted]" };
                            break;
                        case "OT2":
                            if (strTableName == "OtherGroupActivity")
                                strFields = new string[] { "[Tenant name]", "[Date]", "[Group created]", "[Group deleted]" };
                            break;
                        case "OT3":
                            if (strTableName == "OtherMailboxUsage")
                                strFields = new string[] { "[Tenant name]", "[Date]", "[Total number of mailboxes]", "[Total number of inactive mailboxes]", "[Number of mailboxes exceeded warning size]", "[Number of mailboxes which uses less than 25% of its quota]" };
                            break;
                        case "OT4":
                            // OT4 gives sizes in bytes rather than KB, across 11 per-user columns
                            // including percentage used and the warning-quota flag.
                            if (strTableName == "OtherMailboxDetailUsage")
                                strFields = new string[] { "[User name]", "[E-mail address]", "[Mailbox plan]", "[Tenant name]", "[Date]", "[Mailbox size (bytes)]", "[Current mailbox size (bytes)]", "[Percentage used]", "[Inactive]", "[Issue warning when exceeds (bytes)]", "[Exceeded warning quota]" };
                            break;
                    }
                }
                // License reports are accepted under three category spellings. Each case groups
                // four ids, for example L1, LI1, LI5 and L5, which all map to the same list.
                if (ReportCategory == "License" || ReportCategory == "license1" || ReportCategory == "license2")
                {
                    switch (ReportId)
                    {
                        case "L1":
                        case "LI1":
                        case "LI5":
                        case "L5":
                            // Each of the first four license groups requires one exact table name;
                            // a different name returns null. Lists that end in "[SessionIndex]"
                            // carry that column along with the data fields.
                            if (strTableName == "LicenseinfoOrganization_1")
                                strFields = new string[] { "[Sku Part Number]", "[Sku id]", "[License Id]", "[License Applies To]", "[Capability Status]", "[Active Units]", "[Consumed Units]", "[Suspended units]", "[Warning units]", "[Service Plan Name]", "[Service Plan Id]", "[Provisioning Status]", "[Service Applies To]", "[SessionIndex]" };
                            break;
                        case "L2":
                        case "LI2":
                        case "LI6":
                        case "L6":
                            if (strTableName == "LicenseinfoUsers_2")
                                strFields = new string[] { "[Display name]", "[First name]", "[Last name]", "[E-mail address]", "[Mobile Phone]", "[Department]", "[Licensed]", "[Sku Part Number]", "[Sku id]", "[Service Plan Name]", "[Provisioning Status]", "[Usage location]", "[SessionIndex]" };
                            break;
                        case "L3":
                        case "LI3":
                        case "LI7":
                        case "L7":
                            if (strTableName == "LicenseinfoUsersByLicense_1")
                                strFields = new string[] { "[Sku Part Number]", "[Sku id]", "[Service Plan Name]", "[Provisioning Status]", "[Display name]", "[First name]", "[Last name]", "[E-mail address]", "[Mobile Phone]", "[Department]", "[Licensed]", "[Usage location]", "[SessionIndex]" };
                            break;
                        case "L4":
                        case "LI4":
                        case "LI8":
                        case "L8":
                            if (strTableName == "LicenseCountbyLicenseType_1")
                                strFields = new string[] { "[Sku Part Number], [Service name]", "[Service status]", "[Assigned License Count]", "[SessionIndex]" };
                            break;
                        case "L11":
                        case "LI11":
                        case "LI12":
                        case "L12":
                            // The L11 group never tests strTableName, so any table name returns
                            // these five group and license columns.
                            strFields = new string[] { "[Group Name]","[Group Address]", "[Service Plan Name]","[Sku Part Number]","[Total Count]" };
                            break;
                    }
                }
                // Covers three categories that share one switch over security, Exchange and
                // SharePoint report ids.
                if (ReportCategory == "SecurityImpactReport"||ReportCategory == "ExchangeSecurityReport" || ReportCategory == "SharepointOneDriveReport")
                {

                    switch (ReportId)
                    {
                        case "MNO1":
                        case "SMA1":
                        case "EMNO1":
                        case "ESMA1":
                             // Four ids share the mailbox-access columns, and any of them works
                             // with either the non-owner or the shared-mailbox table name. Every
                             // case after this one skips the table-name test.
                             if (strTableName == "NonOwnerMailboxAccessReport_1" || strTableName == "SharedMailboxAccessReport_1")
                                strFields= new string[] { "[Mailbox Name]", "[Mailbox E-mail Address]", "[Identity]", "[User or Group Name]", "[Account Type]", "[User or Group E-mail Address]", "[Access Rights]"};
                            break;

                        case "MSAP1":
                        case "SPSAP1":
                                // Site admin access reports return four columns about personal
                                // sites, whatever the table name.
                                strFields = new string[] { "[Personal Site Of (User)]", "[Personal Site Email]", "[Personal Site URL]", "[Site Admin Access]" };
                            break;

                        case "MODAP1":
                        case "SPODAP1":
                                // Personal-site permission reports extend the site columns with
                                // the user or group, its address, type and permission levels,
                                // giving seven in all.
                                strFields = new string[] { "[Personal Site Of (User)]", "[Personal Site Email]", "[Personal Site URL]", "[User or Group Name]", "[Email Address]", "[Type]", "[Permission Levels]" };
                            break;

                        case "MOPU1":
                        case "MONPU1":
                                // MOPU1 and MONPU1 return the same 21 user-profile columns, from
                                // Display Name through Modified Date.
                                strFields = new string[] {"[Display Name]","[First Name]","[Last Name]","[E-mail Address]","[Identity]","[Mobile Phone]","[Fax]","[Office]","[Title]","[Department]","[Blackberry User]","[Licensed]","[Street Address]","[Postal Code]","[City]","[State or Province]","[Country or Region]","[Usage Location]","[Last Password Change]","[Created Date]","[Modified Date]" };
                            break;

                        case "SR1":
                                // SR1 and SR2 differ only in their second column, "[IsAudit
                                // Enabled]" versus "[Retention Policy]". SR3 returns four
                                // password-policy columns.
                                strFields = new string[] { "[User Name]", "[IsAudit Enabled]", "[Alias]", "[Location]", "[Mail Address]", "[Account Disabled]","[Created Date]","[Modified Date]" }; 
                            break;
                        case "SR2":
                                strFields = new string[] { "[User Name]", "[Retention Policy]", "[Alias]", "[Location]", "[Mail Address]", "[Account Disabled]", "[Created Date]", "[Modified Date]" };
                            break;
                        case "SR3":
                                strFields = new string[] { "[User Name]", "[Strong Password Required]", "[Password Never Expires]", "[Mail Address]"};
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is written, tagged with ModuleName and the method
                // name. The exception is not rethrown, so the caller sees only the return value.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetFieldsForRecipientTableName()", ex.Message);
            }

            // A null return means no list exists for the given category, id and table, or that the
            // lookup failed. Callers must handle null before using the array.
            return strFields;
        }

        //Called when a user select Customize button
        private void SetCustomizeFieldsDiabled()
        {
            // Only visibility changes here. The list view items and CustomFields1 are left as they
            // were, so switching back with SetCustomFieldPropertiesInitial is what clears them.
            PnlChkSelectAll1.Visible = false;
            lvwCustomize.Visible = false;
            lblCustomReport.Visible = false;
            txtCustomization.Visible = true;
        }

        //Called when a user un-check Customize button
        private void SetCustomFieldPropertiesInitial()
        {
            // Reverses SetCustomizeFieldsDiabled by showing the label, select-all panel and list
            // view and hiding the text box.
            lblCustomReport.Visible = true;
            PnlChkSelectAll1.Visible = true;
            lvwCustomize.Visible = true;
            // Puts the list view height back to 360 pixels whenever the initial layout is
            // restored.
            lvwCustomize.Height = 360;
            txtCustomization.Visible = false;
            // Removing the items means that entries from an earlier report are not shown, so the
            // list starts empty each time it is restored.
            lvwCustomize.Items.Clear();
            // Resets the stored selection to an empty string, not null, so later string operations
            // on CustomFields1 still work.
            CustomFields1 = "";
        }

        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
        }
    }
}
