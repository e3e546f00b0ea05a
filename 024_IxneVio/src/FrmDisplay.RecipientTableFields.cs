/*
 * Looks up which columns a report table shows, using three keys: a report category, a report id
 * and a table name, and returns them as an ordered list of bracketed names. It returns null when
 * the keys match nothing. A single method does the whole lookup. An if/else-if chain on the
 * category picks one of seven switch statements, the switch on the report id picks a case, and
 * equality tests on the table name inside that case pick one array literal. Several report ids
 * share a case through stacked labels, and a few cases skip the table-name test altogether. No
 * state is kept between calls: each call builds its answer from literals, and an exception is
 * logged rather than thrown.
 */
using System;
using System.Windows.Forms;
namespace IxneVio
{
    public partial class FrmDisplay : Form
    {
        /// <summary>
        /// The result comes from three exact string comparisons. C# == on strings is ordinal and
        /// case-sensitive, so "mailbox" does not match "Mailbox". ReportCategory selects a switch,
        /// ReportId selects a case within it, and strTableName usually selects the array. A null or
        /// unknown argument makes every == test false or falls through a switch that has no default
        /// label, so the method returns null instead of throwing; callers must check for null. Each
        /// match builds a new array from a literal, so a caller can change the returned array
        /// without affecting later calls.
        /// </summary>
        private string[] GetFieldsForRecipientTableName(string strTableName, string ReportId, string ReportCategory)
        {
            // Starts as null and stays null unless a branch assigns it. It is the not-found value
            // returned at the end, including after a logged exception. Every list assigned below
            // ends with "[SessionIndex]", so a non-null result always has at least two entries.
            string[] strTrue = null;
            // The try covers the whole lookup, so an exception goes to the error log instead of
            // reaching the form code that called this method.
            try
            {
                // Each category test accepts two spellings: a capitalized name and a lowercase
                // name with a suffix, such as "Mailbox" and "mailbox1". Mailbox, mail-user and
                // mail-item categories all reach this one switch, so a mail-user id such as "MU3"
                // is also found when the category is "Mailbox". A report id is only looked up
                // inside the switch its category selects. For example, category "Mailbox" with id
                // "DG1" matches no case here and the method returns null.
                if (ReportCategory == "Mailbox" || ReportCategory == "mailbox1" || ReportCategory == "MailUser" || ReportCategory == "users1" || ReportCategory == "MailItem" || ReportCategory == "mailitem1")
                {
                    // Stacked case labels share one body, so each MBn/MUn pair reads the same
                    // table-name tests. Within a body the table-name tests are joined with else
                    // if, so the first matching name decides the list and later tests are skipped.
                    switch (ReportId)
                    {
                        // First pair: the widest contact view, 28 names covering identity,
                        // organisation, phone numbers, e-mail, notes, web page and postal address.
                        case "MB1":
                        case "MU1":
                            // MailboxGeneral and MailUserGeneral get identical 28-name lists. A
                            // column change made in one literal does not carry over to the other;
                            // both must be edited by hand.
                            if (strTableName == "MailboxGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[Initials]", "[Office]", "[Manager]", "[Assistant Name]", "[Department]", "[Company]", "[Phone]", "[Home Phone]", "[Mobile Phone]", "[Fax]", "[Pager]", "[Other Home Phone]", "[Other Mobile Phone]", "[Other Fax]", "[E-mail]", "[Notes]", "[Web Page]", "[Street Address]", "[State or Province]", "[Postal Code]", "[Post Office Box]", "[City]", "[Country or Region]", "[SessionIndex]" };
                            }
                            else if (strTableName == "MailUserGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[Initials]", "[Office]", "[Manager]", "[Assistant Name]", "[Department]", "[Company]", "[Phone]", "[Home Phone]", "[Mobile Phone]", "[Fax]", "[Pager]", "[Other Home Phone]", "[Other Mobile Phone]", "[Other Fax]", "[E-mail]", "[Notes]", "[Web Page]", "[Street Address]", "[State or Province]", "[Postal Code]", "[Post Office Box]", "[City]", "[Country or Region]", "[SessionIndex]" };
                            }
                            // Any other table name, such as "MailboxQuota" for MB1, leaves strTrue
                            // null. The break then ends the switch and the method returns that
                            // null.
                            break;
                        // Second pair: the short identity list plus the [Created] and [Modified]
                        // timestamps, seven names in all, the same for both general tables.
                        case "MB2":
                        case "MU2":
                            if (strTableName == "MailboxGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[Created]", "[Modified]", "[SessionIndex]" };
                            }
                            else if (strTableName == "MailUserGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[Created]", "[Modified]", "[SessionIndex]" };
                            }

                            break;
                        // Third pair adds an e-mail table alongside the two general tables. Either
                        // the mailbox or the mail-user e-mail table name reaches it through one
                        // combined test.
                        case "MB3":
                        case "MU3":
                            if (strTableName == "MailboxGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strTableName == "MailUserGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strTableName == "MailboxEmail" || strTableName == "MailUserEmail")
                            {
                                strTrue = new string[] { "[Alias]", "[Email Address Type]", "[Email Address]", "[SessionIndex]" };
                            }
                            break;
                        // Fourth pair: the two detail tables differ in size. The mailbox quota
                        // table has 21 names. The mail-user settings table has 11, a subset that
                        // drops the policy, retention dates, home server, the three KB thresholds
                        // and the deleted-item entries.
                        case "MB4":
                        case "MU4":
                            if (strTableName == "MailboxGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strTableName == "MailUserGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strTableName == "MailboxQuota")
                            {
                                strTrue = new string[] { "[Alias]", "[Managed Folder Mailbox Policy]", "[Retention Start Date]", "[Retention End Date]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]", "[Home Server]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]", "[Deleted Item Retention Settings]", "[Keep Deleted Item For (days)]", "[Forwarding Address To]", "[Give Send On Behalf Of Permission To]", "[Do Not Permanently Delete Items]", "[Deliver Messages To Both Forwarding Address And Mailbox]", "[Recipient Limits]", "[SessionIndex]" };
                            }
                            else if (strTableName == "MailUserExSettings")
                            {
                                strTrue = new string[] { "[Alias]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]", "[Forwarding Address To]", "[Give Send On Behalf Of Permission To]", "[Deliver Messages To Both Forwarding Address And Mailbox]", "[Recipient Limits]", "[SessionIndex]" };
                            }
                            break;
                        // Fifth pair narrows the quota or settings table to the two message size
                        // limits in KB, four names with alias and [SessionIndex].
                        case "MB5":
                        case "MU5":
                            if (strTableName == "MailboxGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strTableName == "MailUserGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strTableName == "MailboxQuota" || strTableName == "MailUserExSettings")
                            {
                                strTrue = new string[] { "[Alias]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]", "[SessionIndex]" };
                            }
                            break;
                        // Sixth pair uses the same layout for sender restrictions: the accept and
                        // reject lists plus the authenticated-senders requirement, five names in
                        // all.
                        case "MB6":
                        case "MU6":
                            if (strTableName == "MailboxGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strTableName == "MailUserGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strTableName == "MailboxQuota" || strTableName == "MailUserExSettings")
                            {
                                strTrue = new string[] { "[Alias]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]", "[SessionIndex]" };
                            }
                            break;
                        // Ids from MB7 on have no MU partner, except MB11, which shares its case
                        // with MU7. So "MU8", for example, is matched by no label and returns
                        // null.
                        case "MB7":
                            if (strTableName == "MailboxGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strTableName == "MailUserGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strTableName == "MailboxQuota")
                            {
                                strTrue = new string[] { "[Alias]", "[Managed Folder Mailbox Policy]", "[Retention Start Date]", "[Retention End Date]", "[SessionIndex]" };
                            }
                            break;
                        // MB8 drops the mail-user general test that MB7 still has. Only the
                        // mailbox general and quota table names give a list here.
                        case "MB8":
                            if (strTableName == "MailboxGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strTableName == "MailboxQuota")
                            {
                                // The storage slice of the full quota list: home server, the three
                                // KB thresholds, and the three deleted-item retention entries.
                                strTrue = new string[] { "[Alias]", "[Home Server]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]", "[Deleted Item Retention Settings]", "[Keep Deleted Item For (days)]", "[Do Not Permanently Delete Items]", "[SessionIndex]" };
                            }
                            break;
                        case "MB9":
                            if (strTableName == "MailboxGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strTableName == "MailboxQuota")
                            {
                                // The delivery slice: forwarding address, send-on-behalf
                                // permission, delivery to both forwarding address and mailbox, and
                                // recipient limits.
                                strTrue = new string[] { "[Alias]", "[Forwarding Address To]", "[Give Send On Behalf Of Permission To]", "[Deliver Messages To Both Forwarding Address And Mailbox]", "[Recipient Limits]", "[SessionIndex]" };
                            }
                            break;
                        // Permission report. Its second table uses names for user, type,
                        // permission, inherited flag, state and inheritance type instead of quota
                        // fields.
                        case "MB10":
                            if (strTableName == "MailboxGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strTableName == "MailboxPermission")
                            {
                                strTrue = new string[] { "[User]", "[Type]", "[Permission]", "[Inherited]", "[State]", "[Inheritance Type]", "[SessionIndex]" };
                            }
                            break;
                        // MB11 and MU7 have no general table. The identity names sit directly in
                        // the quota or settings list, so the two general table names return null
                        // here.
                        case "MB11":
                        case "MU7":
                            if (strTableName == "MailboxQuota" || strTableName == "MailUserExSettings")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[SessionIndex]" };
                            }
                            break;
                        // MB12 uses the same four names as MB11 but accepts only "MailboxQuota".
                        // "MailUserExSettings" with MB12 returns null.
                        case "MB12":
                            if (strTableName == "MailboxQuota")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[SessionIndex]" };
                            }
                            break;
                        // MB13 merges identity and quota thresholds into one table and adds
                        // [Mailbox Plan], nine names in all.
                        case "MB13":
                            if (strTableName == "MailboxQuota")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[Home Server]", "[Mailbox Plan]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]", "[SessionIndex]" };
                            }
                            break;
                        // MB14 has three tables: a general list with [E-mail], a quota list with
                        // plan and the three KB thresholds, and a 12-name size list covering logon
                        // times, storage and item counts.
                        case "MB14":
                            if (strTableName == "MailboxGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            if (strTableName == "MailboxQuota")
                            {
                                strTrue = new string[] { "[Alias]", "[Home Server]", "[Mailbox Plan]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]", "[SessionIndex]" };
                            }
                            else if (strTableName == "MailboxSize")
                            {
                                // The same 12-name size list appears again under MB19 and under
                                // MB20's InactiveMailboxes table. Each is a separate literal, so a
                                // column change has to be repeated in all three.
                                strTrue = new string[] { "[Mailbox Type]", "[Database Name]", "[Total Size (KB)]", "[Total number of items]", "[Last Logon Time]", "[Last Logoff Time]", "[Deleted Items (KB)]", "[Storage Limits]", "[Total number of associated messages]", "[Total number of deleted items]", "[Last Logged On User Account]", "[SessionIndex]" };
                            }
                            break;
                        // "MBL20" is a distinct id from "MB20" below. Labels match by exact
                        // string, so their position in the switch does not affect which case runs.
                        case "MBL20":
                            if (strTableName == "MailboxLastLogon")
                            {
                                // Single-table report: identity, alias, address, logon and logoff
                                // times, and created and modified dates, nine names.
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[Email Address]", "[Last Logon Time]", "[Last Logoff Time]", "[Created Date]", "[Modified Date]", "[SessionIndex]" };
                            }
                            break;
                        // MB15 through MB20 each pair the same six-name general list, which places
                        // [E-mail] third, with one per-folder or size table.
                        case "MB15":
                            if (strTableName == "MailboxGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strTableName == "MailboxFolderSecurity")
                            {
                                // Folder security list: one folder name and path with an account
                                // and its permission level.
                                strTrue = new string[] { "[Folder Name]", "[Folder Path]", "[Account Name]", "[Permission Level]", "[SessionIndex]" };
                            }
                            break;
                        case "MB16":
                            if (strTableName == "MailboxQuota")
                            {
                                // MB16 has only a quota table. It adds [E-mail] to the MB13 names,
                                // giving ten.
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[Alias]", "[Home Server]", "[Mailbox Plan]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]", "[SessionIndex]" };
                            }
                            break;
                        case "MB17":
                            if (strTableName == "MailboxGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strTableName == "MailboxFolderProperties")
                            {
                                // Folder properties give size, creation date, folder type, and
                                // item and deleted-item counts for the folder alone and for the
                                // folder with its subfolders.
                                strTrue = new string[] { "[Folder Name]", "[Folder Path]", "[Total Size (KB)]", "[Created Date]", "[Folder Type]", "[Items in Folder]", "[Deleted Items in Folder]", "[Items in Folder and Subfolders]", "[Deleted Items in Folder and Subfolders]", "[SessionIndex]" };
                            }
                            break;
                        case "MB18":
                            if (strTableName == "MailboxGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strTableName == "MailboxFolderAttachment")
                            {
                                // Attachment list: folder location plus attachment name,
                                // extension, path, size and last access time.
                                strTrue = new string[] { "[Folder Name]", "[Folder Path]", "[Attachment Name]", "[Attachment Extension]", "[Attachment Path]", "[Attachment Size]", "[Last Access Time]", "[SessionIndex]" };
                            }
                            break;
                        case "MB19":
                            if (strTableName == "MailboxGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strTableName == "MailboxSize")
                            {
                                strTrue = new string[] { "[Mailbox Type]", "[Database Name]", "[Total Size (KB)]", "[Total number of items]", "[Last Logon Time]", "[Last Logoff Time]", "[Deleted Items (KB)]", "[Storage Limits]", "[Total number of associated messages]", "[Total number of deleted items]", "[Last Logged On User Account]", "[SessionIndex]" };
                            }
                            break;
                        // MB20 returns the MailboxSize names unchanged, but under the table name
                        // "InactiveMailboxes". "MailboxSize" itself returns null for this id.
                        case "MB20":
                            if (strTableName == "MailboxGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strTableName == "InactiveMailboxes")
                            {
                                strTrue = new string[] { "[Mailbox Type]", "[Database Name]", "[Total Size (KB)]", "[Total number of items]", "[Last Logon Time]", "[Last Logoff Time]", "[Deleted Items (KB)]", "[Storage Limits]", "[Total number of associated messages]", "[Total number of deleted items]", "[Last Logged On User Account]", "[SessionIndex]" };
                            }
                            break;
                        // Fourteen labels share this body: MI1 to MI13 and DMI3. Every mail-item
                        // id therefore accepts the same table names and gets the same lists; the
                        // id only decides whether this case is reached.
                        case "MI1":
                        case "MI2":
                        case "MI3":
                        case "DMI3":
                        case "MI4":
                        case "MI5":
                        case "MI6":
                        case "MI7":
                        case "MI8":
                        case "MI9":
                        case "MI10":
                        case "MI11":
                        case "MI12":
                        case "MI13":
                            if (strTableName == "MailboxGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strTableName == "ReadMailItem")
                            {
                                strTrue = new string[] { "[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[To]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]" };
                            }
                            else if (strTableName == "UnreadMailItem")
                            {
                                strTrue = new string[] { "[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[To]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]" };
                            }
                            else if (strTableName == "DeletedMailItem")
                            {
                                strTrue = new string[] { "[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[To]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]" };
                            }
                            else if (strTableName == "RecoverDeletedMailItem")
                            {
                                strTrue = new string[] { "[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[To]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]" };
                            }
                            else if (strTableName == "HighMailItem")
                            {
                                strTrue = new string[] { "[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[To]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]" };
                            }
                            else if (strTableName == "LowMailItem")
                            {
                                strTrue = new string[] { "[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[To]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]" };
                            }
                            else if (strTableName == "JunkMailItem")
                            {
                                strTrue = new string[] { "[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[To]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]" };
                            }
                            else if (strTableName == "MailItemSummary")
                            {
                                strTrue = new string[] { "[Email Address]", "[Total number of folders]", "[Total number of items]", "[Total number of read items]", "[Total number of unread items]", "[Total number of appointments]", "[Total Number of tasks]", "[Total Number of contacts]", "[Folder name]", "[Folder path]", "[Number of Subfolders]", "[Number of items]", "[Number of read items]", "[Number of unread items]", "[SessionIndex]" };
                            }
                            else if (strTableName == "ExternalInboxItem1")
                            {
                                strTrue = new string[] { "[From]", "[To]", "[Subject]", "[Folder Name]", "[Folder Path]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]" };
                            }
                            else if (strTableName == "ExternalSentItem1")
                            {
                                strTrue = new string[] { "[From]", "[To]", "[Subject]", "[Folder Name]", "[Folder Path]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]" };
                            }
                            else if (strTableName == "MailSendAs")
                            {
                                strTrue = new string[] { "[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[To]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]" };
                            }
                            else if (strTableName == "MailVolumeCountSentAndReceived")
                            {
                                strTrue = new string[] { "[Display Name]", "[E-mail Address]", "[Folder Path]", "[Folder Name]", "[Date]", "[00:00 to 00:59]", "[01:00 to 01:59]", "[02:00 to 02:59]", "[03:00 to 03:59]", "[04:00 to 04:59]", "[05:00 to 05:59]", "[06:00 to 06:59]", "[07:00 to 07:59]", "[08:00 to 08:59]", "[09:00 to 09:59]", "[10:00 to 10:59]", "[11:00 to 11:59]", "[12:00 to 12:59]", "[13:00 to 13:59]", "[14:00 to 14:59]", "[15:00 to 15:59]", "[16:00 to 16:59]", "[17:00 to 17:59]", "[18:00 to 18:59]", "[19:00 to 19:59]", "[20:00 to 20:59]", "[21:00 to 21:59]", "[22:00 to 22:59]", "[23:00 to 23:59]", "[Total Count]", "[SessionIndex]" };
                            }
                            else if (strTableName == "MailItemDetails_2")
                            {
                                strTrue = new string[] { "[Email Address]", "[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[From Address]", "[To]", "[To Address]", "[Cc]", "[Cc Address]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Attachment Name]", "[Attachment Size (KB)]", "[Is Read]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]" };
                            }
                            // A mail-item id with any other table name, such as "MailboxQuota",
                            // reaches this break with strTrue still null.
                            break;
                    }
                }
                else if (ReportCategory == "DistributionGroup" || ReportCategory == "groups1" || ReportCategory == "MailContact" || ReportCategory == "contacts1")
                {
                    // Groups and contacts share this switch. DGn and MCn are paired the same way
                    // as the mailbox pairs, and DG8 and DG9 have no contact partner.
                    switch (ReportId)
                    {
                        case "DG1":
                        case "MC1":
                            // Depending on the general table requested, DG1/MC1 returns either a
                            // group list of eight names ending in group type and manager, or a
                            // contact list of eleven names covering message format settings.
                            if (strTableName == "DistributionGroupGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[E-mail]", "[Recipient Type]", "[Group Type]", "[Managed By]", "[SessionIndex]" };
                            }
                            if (strTableName == "MailContactGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[E-mail]", "[Recipient Type]", "[Max Recipient Per Message]", "[Use Mapi Rich Text Format]", "[Use Prefer Message Format]", "[Message Format]", "[Message Body Format]", "[SessionIndex]" };
                            }
                            break;
                        // From DG2/MC2 onward, the group and contact table names share one test,
                        // so both kinds of recipient get the same list.
                        case "DG2":
                        case "MC2":
                            if (strTableName == "DistributionGroupGeneral" || strTableName == "MailContactGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[E-mail]", "[Created]", "[Modified]", "[SessionIndex]" };
                            }
                            break;
                        // The e-mail report reads only the two e-mail tables. A general table name
                        // with DG3 or MC3 returns null.
                        case "DG3":
                        case "MC3":
                            if (strTableName == "DistributionGroupEmail" || strTableName == "MailContactEmail")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[Email Address Type]", "[Email Address]", "[SessionIndex]" };
                            }
                            break;
                        // Identity with e-mail plus the size limits and sender restrictions, ten
                        // names. DG5/MC5 and DG6/MC6 split this list into its size and restriction
                        // halves.
                        case "DG4":
                        case "MC4":
                            if (strTableName == "DistributionGroupGeneral" || strTableName == "MailContactGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[Alias]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]", "[SessionIndex]" };
                            }
                            break;
                        case "DG5":
                        case "MC5":
                            if (strTableName == "DistributionGroupGeneral" || strTableName == "MailContactGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]", "[SessionIndex]" };
                            }
                            break;
                        case "DG6":
                        case "MC6":
                            if (strTableName == "DistributionGroupGeneral" || strTableName == "MailContactGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]", "[SessionIndex]" };
                            }
                            break;
                        // The shortest shared group/contact list: identity, alias and e-mail only.
                        case "DG7":
                        case "MC7":
                            if (strTableName == "DistributionGroupGeneral" || strTableName == "MailContactGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[E-mail]", "[SessionIndex]" };
                            }
                            break;
                        // DG8 keeps identity to two names and puts membership in a separate member
                        // table: a member count, member name and member e-mail.
                        case "DG8":
                            if (strTableName == "DistributionGroupGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[SessionIndex]" };
                            }
                            else if (strTableName == "DistributionGroupMember")
                            {
                                strTrue = new string[] { "[Number of members]", "[Member Name]", "[E-mail]", "[SessionIndex]" };
                            }
                            break;
                        // DG9 is a group-only, single-table report that adds the member join and
                        // depart restrictions.
                        case "DG9":
                            if (strTableName == "DistributionGroupGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[E-mail]", "[Member Join Restriction]", "[Member Depart Restriction]", "[SessionIndex]" };
                            }
                            break;
                    }

                }
                else if (ReportCategory == "PublicFolder" || ReportCategory == "publicfolders1")
                {
                    // Public folder lists mostly use lower case after the first word, for example
                    // [Display name] and [Alias name]. Code that matches these columns by exact
                    // text must use the spelling given here, not the mailbox forms.
                    switch (ReportId)
                    {

                        // Each public folder id tests for at most two table names.
                        // PublicFolderGeneral appears in every case except PF3.
                        case "PF1":
                            if (strTableName == "PublicFolderGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display name]", "[Alias name]", "[E-mail address]", "[Folder name]", "[Recipient type]", "[Address list membership]", "[SessionIndex]" };
                            }
                            break;
                        case "PF2":
                            if (strTableName == "PublicFolderGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display name]", "[Alias name]", "[E-mail address]", "[Folder name]", "[Created]", "[Modified]", "[SessionIndex]" };
                            }
                            break;
                        case "PF3":
                            if (strTableName == "PublicFolderEmail")
                            {
                                // PF3 answers only for the public folder e-mail table, listing
                                // address type and address per folder, seven names.
                                strTrue = new string[] { "[Object Name]", "[Display name]", "[Alias name]", "[Folder name]", "[E-mail address type]", "[E-mail address]", "[SessionIndex]" };
                            }
                            break;
                        case "PF4":
                            if (strTableName == "PublicFolderGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display name]", "[Alias name]", "[E-mail address]", "[Recipient type]", "[SessionIndex]" };
                            }
                            else if (strTableName == "PublicFolderQuota")
                            {
                                // The quota table is per folder: path, the two KB quotas, maximum
                                // item size, age limit and the days deleted items are kept.
                                strTrue = new string[] { "[Folder name]", "[Folder path]", "[Issue warning quota at (KB)]", "[Prohibit post quota at (KB)]", "[Maximum item size]", "[Age limit]", "[Keep deleted item for (days)]", "[SessionIndex]" };
                            }
                            break;
                        case "PF5":
                            if (strTableName == "PublicFolderGeneral")
                            {
                                // PF5 holds all size, restriction and delivery settings in the
                                // general table, 14 names. PF6 and PF7 below take the size part
                                // and the restriction part of it.
                                strTrue = new string[] { "[Object Name]", "[Display name]", "[Alias name]", "[E-mail address]", "[Folder name]", "[Outgoing message size (KB)]", "[Incoming message size (KB)]", "[Accept messages from]", "[Reject messages from]", "[Require that all senders are authenticated]", "[Forwarding address to]", "[Give send on behalf of permission to]", "[Deliver messages to both forwarding address and mailbox]", "[SessionIndex]" };
                            }
                            break;
                        case "PF6":
                            if (strTableName == "PublicFolderGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display name]", "[Alias name]", "[E-mail address]", "[Folder name]", "[Outgoing message size (KB)]", "[Incoming message size (KB)]", "[SessionIndex]" };
                            }
                            break;
                        case "PF7":
                            if (strTableName == "PublicFolderGeneral")
                            {
                                strTrue = new string[] { "[Object name]", "[Display name]", "[Alias name]", "[E-mail address]", "[Folder name]", "[Accept messages from]", "[Reject messages from]", "[Require That All Senders Are Authenticated]", "[SessionIndex]" };
                            }
                            break;
                        case "PF8":
                            if (strTableName == "PublicFolderGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display name]", "[Alias name]", "[E-mail address]", "[Folder name]", "[SessionIndex]" };
                            }
                            break;
                        // Permission report: the general table keeps four identity names, and the
                        // permission table gives folder name, path and [Permissions].
                        case "PF9":
                            if (strTableName == "PublicFolderGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display name]", "[Alias name]", "[E-mail address]", "[SessionIndex]" };
                            }
                            else if (strTableName == "PublicFolderPermission")
                            {
                                strTrue = new string[] { "[Folder name]", "[Folder path]", "[Permissions]", "[SessionIndex]" };
                            }
                            break;
                        // PF10 and PF11 share one body and return identical lists. The size table
                        // covers owner and contact counts, total size and items, times, and
                        // deleted and associated item counts.
                        case "PF10":
                        case "PF11":
                            if (strTableName == "PublicFolderGeneral")
                            {
                                strTrue = new string[] { "[Object Name]", "[Display name]", "[Alias name]", "[E-mail address]", "[SessionIndex]" };
                            }
                            else if (strTableName == "PublicFolderSize")
                            {
                                strTrue = new string[] { "[Folder name]", "[Folder path]", "[Owner count]", "[Contact count]", "[Total Size (KB)]", "[Total number of items]", "[Created time]", "[Last Modified Time]", "[Deleted Items (KB)]", "[Total number of associated messages]", "[Total number of deleted items]", "[SessionIndex]" };
                            }
                            break;
                        case "PF12":
                            if (strTableName == "PublicFolderGeneral")
                            {
                                // PF12 returns a single general list that adds [Folder path],
                                // seven names.
                                strTrue = new string[] { "[Object Name]", "[Display name]", "[Alias name]", "[E-mail address]", "[Folder name]", "[Folder path]", "[SessionIndex]" };
                            }
                            break;
                    }
                }
                else if (ReportCategory == "Other" || ReportCategory == "mailboxstats1")
                {
                    // Tenant-level statistics. Each id accepts exactly one table name, and any
                    // other name returns null.
                    switch (ReportId)
                    {
                        case "OT1":
                            if (strTableName == "OtherMailboxActivity")
                            {
                                strTrue = new string[] { "[Tenant Name]", "[Date]", "[Total number of active mailboxes]", "[Number of accounts created]", "[Number of accounts deleted]", "[SessionIndex]" };
                            }
                            break;
                        case "OT2":
                            if (strTableName == "OtherGroupActivity")
                            {
                                strTrue = new string[] { "[Tenant name]", "[Date]", "[Group created]", "[Group deleted]", "[SessionIndex]" };
                            }
                            break;
                        case "OT3":
                            if (strTableName == "OtherMailboxUsage")
                            {
                                // This list includes a count of mailboxes using less than 25% of
                                // their quota. The percent sign is part of the name text.
                                strTrue = new string[] { "[Tenant name]", "[Date]", "[Total number of mailboxes]", "[Total number of inactive mailboxes]", "[Number of mailboxes exceeded warning size]", "[Number of mailboxes which uses less than 25% of its quota]", "[SessionIndex]" };
                            }
                            break;
                        case "OT4":
                            if (strTableName == "OtherMailboxDetailUsage")
                            {
                                // Sizes in this per-user list are in bytes, unlike the KB columns
                                // in the mailbox quota lists above.
                                strTrue = new string[] { "[User name]", "[E-mail address]", "[Mailbox plan]", "[Tenant name]", "[Date]", "[Mailbox size (bytes)]", "[Current mailbox size (bytes)]", "[Percentage used]", "[Inactive]", "[Issue warning when exceeds (bytes)]", "[Exceeded warning quota]", "[SessionIndex]" };
                            }
                            break;
                    }
                }
                else if (ReportCategory == "License" || ReportCategory == "license1" || ReportCategory == "license2")
                {
                    // Each license report has three or four ids sharing one body, such as L1, LI1
                    // and LI5. The lowercase category spellings "license1" and "license2" reach
                    // the same switch as "License".
                    switch (ReportId)
                    {
                        case "L1":
                        case "LI1":
                        case "LI5":
                            // Organisation list of 14 names: SKU, unit counts and service plan
                            // status. Only the table name "LicenseinfoOrganization_1" gives it for
                            // these ids.
                            if (strTableName == "LicenseinfoOrganization_1")
                            {
                                strTrue = new string[] { "[Sku Part Number]", "[Sku id]", "[License Id]", "[License Applies To]", "[Capability Status]", "[Active Units]", "[Consumed Units]", "[Suspended units]", "[Warning units]", "[Service Plan Name]", "[Service Plan Id]", "[Provisioning Status]", "[Service Applies To]", "[SessionIndex]" };
                            }
                            break;
                        case "L2":
                        case "LI2":
                        case "LI6":
                            if (strTableName == "LicenseinfoUsers_2")
                            {
                                // Per-user license list, 13 names. It is returned only for
                                // "LicenseinfoUsers_2"; any other table name with these ids
                                // returns null.
                                strTrue = new string[] { "[Display name]", "[First name]", "[Last name]", "[E-mail address]", "[Mobile Phone]", "[Department]", "[Licensed]", "[Sku Part Number]", "[Sku id]", "[Service Plan Name]", "[Provisioning Status]", "[Usage location]", "[SessionIndex]" };
                            }
                            break;
                        case "L3":
                        case "LI3":
                        case "LI7":
                            // No table-name test here or in the next two cases. Any strTableName,
                            // including null, gets this list: the 13 names of the previous case
                            // reordered so that SKU and service plan come first.
                            strTrue = new string[] { "[Sku Part Number]", "[Sku id]", "[Service Plan Name]", "[Provisioning Status]", "[Display name]", "[First name]", "[Last name]", "[E-mail address]", "[Mobile Phone]", "[Department]", "[Licensed]", "[Usage location]", "[SessionIndex]" };
                            break;
                        case "L4":
                        case "LI4":
                        case "LI8":
                            strTrue = new string[] { "[Sku Part Number], [Service name]", "[Service status]", "[Assigned License Count]", "[SessionIndex]" };
                            break;
                        case "L11":
                        case "LI11":
                        case "LI12":
                        case "L12":
                            // Group-based license counts, shared by four ids and also returned for
                            // any table name.
                            strTrue = new string[] { "[Group Name]", "[Group Address]", "[Service Plan Name]", "[Sku Part Number]", "[Total Count]", "[SessionIndex]" };
                            break;
                    }
                }
                else if (ReportCategory == "lstteams" || ReportCategory == "lstteamsSecurity" || ReportCategory == "lstteamsanalytics")
                {
                    // Teams report ids are descriptive names, not short codes, and the three Teams
                    // categories share this switch. Each id accepts one table name; for
                    // "TeamsUsers" the id and the table name are the same string.
                    switch (ReportId)
                    {
                        case "TeamsLstBoxItem":
                            if (strTableName == "TeamsGeneral")
                            {
                                // General team list: identity, description, creation date,
                                // visibility, and channel and member counts.
                                strTrue = new string[] { "[Display Name]", "[Mail Id]", "[Description]", "[Created Date]", "[Visibility]", "[Number of Channels]", "[Number of Members]", "[SessionIndex]" };
                            }
                            break;
                        case "TeamsDeletedLstBoxItem":
                            if (strTableName == "TeamsDeletedGeneral")
                            {
                                // Deleted teams add a [Deleted Date] and use [Mail Address] where
                                // the general list uses [Mail Id].
                                strTrue = new string[] { "[Display Name]", "[Mail Address]", "[Description]", "[Created Date]", "[Deleted Date]", "[Visibility]", "[SessionIndex]" };
                            }
                            break;
                        case "TeamMembersLstBoxItem":
                            if (strTableName == "TeamMembersGeneral")
                            {
                                // Membership lists repeat the team name and address alongside each
                                // member's name and mail id.
                                strTrue = new string[] { "[Teams Name]", "[Address of Teams]", "[Number of Members]", "[Member Name]", "[Mail Id]", "[SessionIndex]" };
                            }
                            break;
                        case "TeamsOwnersLstBoxItem":
                            if (strTableName == "TeamsOwnersGeneral_1")
                            {
                                // The owner list uses a table name with the "_1" suffix; the
                                // shorter name "TeamsOwnersGeneral" returns null.
                                strTrue = new string[] { "[Teams Name]", "[Address of Teams]", "[Number of Owners]", "[Owner Name]", "[Mail Address]", "[SessionIndex]" };
                            }
                            break;
                        case "TeamsOwnersNotMembersLstBoxItem":
                            if (strTableName == "TeamsOwnersNotMembersGeneral")
                            {
                                // Owners who are not members: team identity plus owner name and
                                // address, without a count.
                                strTrue = new string[] { "[Teams Name]", "[Address of Teams]", "[Owner Name]", "[Mail Address]", "[SessionIndex]" };
                            }
                            break;
                        case "TeamsUserMembershipLstBoxItem":
                            if (strTableName == "TeamsUserMembership")
                            {
                                // User-centred membership: each user's name and address with the
                                // team's name and address.
                                strTrue = new string[] { "[User Name]", "[Mail Address]", "[Name of the Teams]", "[Address of the Teams]", "[SessionIndex]" };
                            }
                            break;
                        case "TeamsUsers":
                            if (strTableName == "TeamsUsers")
                            {
                                strTrue = new string[] { "[User Name]", "[Mail Address]", "[SessionIndex]" };
                            }
                            break;
                        case "TeamsChannelsLstBoxItem":
                            if (strTableName == "TeamsChannelsGeneral_1")
                            {
                                // Channel list: a channel count plus each channel's name, address
                                // and membership type.
                                strTrue = new string[] { "[Teams Name]", "[Address of Teams]", "[Number of Channels]", "[Channel Name]", "[Mail Address]", "[Membership Type]", "[SessionIndex]" };
                            }
                            break;
                        case "TeamExternalMembersLstBoxItem":
                            if (strTableName == "TeamExternalMembers")
                            {
                                // External members and external owners use matching five-name
                                // lists, differing only in the member or owner column.
                                strTrue = new string[] { "[Teams Name]", "[Address of Teams]", "[Member Name]", "[Mail Id]", "[SessionIndex]" };
                            }
                            break;
                        case "TeamExternalOwnersLstBoxItem":
                            if (strTableName == "TeamExternalOwners")
                            {
                                strTrue = new string[] { "[Teams Name]", "[Address of Teams]", "[Owner Name]", "[Mail Id]", "[SessionIndex]" };
                            }
                            break;
                        case "TeamsMeetingsLstBoxItem":
                            if (strTableName == "TeamsMeetingsGeneral_1")
                            {
                                // Meeting list of 13 names: subject, times, recurrence, location,
                                // organizer, both attendee lists, importance and reminder minutes.
                                strTrue = new string[] { "[Teams Name]", "[Address of Teams]", "[Subject]", "[Start Time]", "[End Time]", "[Recurrence]", "[Location]", "[Organizer]", "[Required Attendees]", "[Optional Attendees]", "[Importance]", "[Reminder before start (in mins)]", "[SessionIndex]" };
                            }
                            break;
                        case "TeamsMeetingsMessagesLstBoxItem":
                            if (strTableName == "TeamsMeetingsMessagesGeneral")
                            {
                                // Meeting messages keep the core meeting fields and add channel,
                                // sender, [Count] and [Total Count].
                                strTrue = new string[] { "[Teams Name]", "[Address of Teams]", "[Subject]", "[Channel]", "[Start Time]", "[End Time]", "[Location]", "[Organizer]", "[Sender]", "[Count]", "[Total Count]", "[SessionIndex]" };
                            }
                            break;
                        case "TeamsApplicationsLstBoxItem":
                            if (strTableName == "TeamsApplicationsGeneral")
                            {
                                strTrue = new string[] { "[Teams Name]", "[Application Name]", "[Version]", "[SessionIndex]" };
                            }
                            break;
                        case "TeamsTabsLstBoxItem":
                            if (strTableName == "TeamsTabsGeneral")
                            {
                                // Tab list: channel, tab name and type, web and content URLs, and
                                // distribution method.
                                strTrue = new string[] { "[Teams Name]", "[Channel Name]", "[Tab Name]", "[Tab Type]", "[Web Url]", "[Content Url]", "[Distribution Method]", "[SessionIndex]" };
                            }
                            break;
                        case "TeamsEventAnalyticsLstBoxItem":
                            if (strTableName == "TeamsEventAnalyticsGeneral")
                            {
                                // Event analytics is the 13-name meeting list with four team
                                // totals inserted after the team address, giving 17 names.
                                strTrue = new string[] { "[Teams Name]", "[Address of Teams]", "[Total Number of Meetings]", "[Total Meeting Hours]", "[Total Meeting Hours (per day)]", "[Active User]", "[Subject]", "[Start Time]", "[End Time]", "[Recurrence]", "[Location]", "[Organizer]", "[Required Attendees]", "[Optional Attendees]", "[Importance]", "[Reminder before start (in mins)]", "[SessionIndex]" };
                            }
                            break;
                    }
                }
                else if (ReportCategory == "SecurityImpactReport" || ReportCategory == "ExchangeSecurityReport" || ReportCategory == "SharepointOneDriveReport")
                {
                    // Three security and sharing categories share this switch. The E-prefixed ids
                    // reach the same body as MNO1 and SMA1.
                    switch (ReportId)
                    {
                        case "MNO1":
                        case "SMA1":
                        case "EMNO1":
                        case "ESMA1":
                            // Either access-report table name returns the same eight-name mailbox
                            // access list, covering the granted user or group and its access
                            // rights.
                            if (strTableName == "NonOwnerMailboxAccessReport_1" || strTableName == "SharedMailboxAccessReport_1")
                            {
                                strTrue = new string[] { "[Mailbox Name]", "[Mailbox E-mail Address]", "[Identity]", "[User or Group Name]", "[Account Type]", "[User or Group E-mail Address]", "[Access Rights]", "[SessionIndex]" };
                            }
                            break;
                        case "MSAP1":
                        case "SPSAP1":
                            // Personal-site admin list. It has no table-name test, so any
                            // strTableName gets it.
                            strTrue = new string[] { "[Personal Site Of (User)]", "[Personal Site Email]", "[Personal Site URL]", "[Site Admin Access]", "[SessionIndex]" };
                            break;
                        case "MODAP1":
                        case "SPODAP1":
                            // Personal-site sharing list, also returned without a table-name test,
                            // covering each user or group with its type and permission levels.
                            strTrue = new string[] { "[Personal Site Of (User)]", "[Personal Site Email]", "[Personal Site URL]", "[User or Group Name]", "[Email Address]", "[Type]", "[Permission Levels]", "[SessionIndex]" };
                            break;
                        case "MOPU1":
                        case "MONPU1":
                            // User profile list of 22 names covering contact, address, license and
                            // password-change fields. It is shared by MOPU1 and MONPU1, again
                            // without a table-name test.
                            strTrue = new string[] { "[Display Name]", "[First Name]", "[Last Name]", "[E-mail Address]", "[Identity]", "[Mobile Phone]", "[Fax]", "[Office]", "[Title]", "[Department]", "[Blackberry User]", "[Licensed]", "[Street Address]", "[Postal Code]", "[City]", "[State or Province]", "[Country or Region]", "[Usage Location]", "[Last Password Change]", "[Created Date]", "[Modified Date]", "[SessionIndex]" };
                            break;
                    }
                }
            }
            catch (Exception _Exception)
            {
                // Only the exception message is logged, with this method's name and ModuleName;
                // the stack trace is not passed on. Execution then continues to the return below.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetFieldsForRecipientTableName()", _Exception.Message);
            }
            // A null result means either that no branch matched or that an exception occurred
            // before any assignment. The caller cannot tell these apart from the returned value
            // alone.
            return strTrue;
        }
    }
}
