/*
 * Finds out, for one sent message, whether each To and Cc recipient received it, read it or moved
 * it to a deleted folder, and stores one row per finding in a MailRecipientStatus table in SQL
 * Server or SQLite. InitiateDataCollection copies the UI inputs into fields and awaits
 * GetSelectedItemDetails. That method first creates or empties the table, then connects two EWS
 * services to Exchange Online: one impersonates the chosen mailbox to bind the message, the other
 * impersonates each recipient in turn. Distribution lists are expanded through remote PowerShell
 * and contact groups through EWS, and every recipient's mail folders are searched by Internet
 * message id. The filled DataTable goes to WritetoDatabase, progress is published through three
 * static strings, and errors are logged and swallowed at each level.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.Exchange.WebServices.Data;
using ExchangeMailExtractor;
using MailExport;
using MailSuite.Support;
using SPOnlineReporter;
using ProfileManager = SPOnlineReporter.ProfileManager;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;
using Task = System.Threading.Tasks.Task;

namespace Mail_Analytics.Mail_Delivery
{

    public class ProcessDeliveryDetails
    {
        /// <summary>
        /// Source name passed first to every log entry in the class, except setProxy, which logs
        /// under its own literal text.
        /// </summary>
        string msClassName = "Mail_Analytics.Mail_Delivery_ProcessDeliveryDetails";
        #region date range relative params
        string mscondition = string.Empty;
        string msvalue = string.Empty;

        /// <summary>
        /// msmailbox is the SMTP address impersonated to bind the source message, and msitemIds is
        /// passed whole to one EWS ItemId, so it has to hold a single item id.
        /// </summary>
        string msmailbox = string.Empty;
        string msitemIds = string.Empty;
        string msconvIds = string.Empty;
        #endregion
        #region Public Members
        /// <summary>
        /// Static, so every instance shares them and a later run overwrites what an earlier one
        /// showed. MailboxText and MailboxCount go back to these placeholders when a source message
        /// is found; FolderText keeps its last value until the next recipient's folder scan.
        /// </summary>
        public static string MailboxText = "Current mailbox: collecting mailboxes...";
        public static string FolderText = "Current folder: collecting folders...";
        public static string MailboxCount = "Processing mailbox: collecting mailboxes...";
        #endregion


        /// <summary>
        /// Entry point. Copies the five UI values into fields, then awaits the collection run. Any
        /// exception is logged here rather than rethrown, so the awaiting caller sees normal
        /// completion and has to rely on the log or on the table to learn of failures.
        /// </summary>
        public async Task InitiateDataCollection(string dateConditionFromUI, string DateValueFromUI, string selectedMailboxFromUI, string selectedItemIdsFromUI, string conversationIdsFromUI)
        {
            try
            {
                mscondition = dateConditionFromUI;
                msvalue = DateValueFromUI;
                msmailbox = selectedMailboxFromUI;
                msitemIds = selectedItemIdsFromUI;
                msconvIds = conversationIdsFromUI;
                // Runs only after every field is set, because GetSelectedItemDetails takes no
                // parameters and reads msmailbox and msitemIds from the fields.
                await GetSelectedItemDetails();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(msClassName, "InitiateDataCollection", ex.Message);

            }
        }

        #region Data Collection
        /// <summary>
        /// Does the whole collection for one message. Rows build up in memory and are written once,
        /// at the end, after every recipient has been handled. The table is emptied before any
        /// Exchange call, so a failure further down leaves it empty for this run rather than
        /// holding the previous results.
        /// </summary>
        async Task GetSelectedItemDetails()
        {
            try
            {
                // Creates the table if needed and deletes the previous contents, so each run
                // replaces the earlier results.
                TableCreate();
                // The column names and order of dt must match the database table, because
                // WritetoDatabase builds each INSERT column list from the DataTable columns.
                DataTable dt = ReturnDatatable();
                ExchangeMail exchangeMail = new ExchangeMail();
                ExchangeService service = new ExchangeService();
                ProfileManager pm = new ProfileManager();
                // The stored credential for the current user supplies the basic-auth name and
                // password and the ExchangeMail fields. It is read even when MFA is on.
                NetworkCredential cred = (NetworkCredential)pm.GetNetworkCredential(Valuestore.UserName);

                // The callback is process-wide through ServicePointManager: from here on, every
                // HTTPS request in the process is accepted only when ValidateServerCertificate
                // reports no policy errors.
                ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
                // Without MFA the service uses the stored name and password. With MFA it asks
                // Common for an OAuth token. If no token comes back, only a log entry is written,
                // the method carries on, and the service's credentials are left unset.
                if (!Valuestore.UseMFA)
                    service.Credentials = new WebCredentials(cred.UserName, cred.Password);
                else
                {
                    string accessToken = string.Empty;
                    // A null token and an empty token are treated alike by the check that follows.
                    accessToken = await Common.GetAccessTokenforEWS("https://outlook.office.com/EWS.AccessAsUser.All");
                    if (accessToken != null && accessToken != string.Empty)
                        service.Credentials = new OAuthCredentials(accessToken);
                    else
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(msClassName, "GetSelectedItemDetails", "EWS");
                }

                // TraceEnabled turns on EWS request tracing. SCP lookup is an Autodiscover step,
                // and it is switched off here because the service URL is set directly.
                service.WebProxy = setProxy();
                service.TraceEnabled = true;
                service.EnableScpLookup = false;
                service.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");

                exchangeMail.Username = cred.UserName;
                exchangeMail.Domainname = string.Empty;
                exchangeMail.password = cred.Password;
                exchangeMail.Servername = string.Empty;
                exchangeMail.GetInput();
                exchangeMail.Connect(service);

                // Impersonation is a property of the service, so a second one is needed. This
                // service is re-pointed at each recipient, while service stays on the sender
                // mailbox for binding the message and expanding contact groups.
                ExchangeService targetservice = new ExchangeService();

                // Repeats the source-service setup, including a separate token request in MFA
                // mode. It logs under its own tag, so a missing token for the target can be told
                // apart from one for the source.
                ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
                if (!Valuestore.UseMFA)
                    targetservice.Credentials = new WebCredentials(cred.UserName, cred.Password);
                else
                {
                    string accessToken = string.Empty;
                    accessToken = await Common.GetAccessTokenforEWS("https://outlook.office.com/EWS.AccessAsUser.All");
                    if (accessToken != null && accessToken != string.Empty)
                        targetservice.Credentials = new OAuthCredentials(accessToken);
                    else
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(msClassName, "GetSelectedItemDetails-TargetService", "EWS");

                }
                targetservice.WebProxy = setProxy();
                targetservice.TraceEnabled = true;
                targetservice.EnableScpLookup = false;
                targetservice.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");

                exchangeMail.Username = cred.UserName;
                exchangeMail.Domainname = string.Empty;
                exchangeMail.password = cred.Password;
                exchangeMail.Servername = string.Empty;
                exchangeMail.GetInput();
                exchangeMail.Connect(targetservice);

                // CheckImpersonation tests the rights and also leaves service impersonating
                // msmailbox; the next lines set the same values again. When it fails, nothing is
                // collected and the emptied table stays empty.
                if (CheckImpersonation(service, msmailbox))
                {

                    service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, msmailbox);
                    try
                    {
                        // HttpHeaders is a dictionary, so the old anchor has to be removed first;
                        // otherwise Add would throw on the duplicate key. Any exception here is
                        // ignored and the bind below still runs.
                        service.HttpHeaders.Remove("X-AnchorMailbox");
                        service.HttpHeaders.Add("X-AnchorMailbox", msmailbox);
                    }
                    catch
                    {

                    }


                    // An invalid or unknown id makes Bind throw. That ends the run at the outer
                    // catch, with nothing written.
                    Item item = Item.Bind(service, new ItemId(msitemIds));

                    if (item != null)
                    {
                        // Only an EmailMessage continues. Any other item type falls through, and
                        // the method ends without writing rows.
                        if (item is EmailMessage)
                        {
                            MailboxCount = "Processing mailbox: collecting mailboxes...";
                            MailboxText = "Current mailbox: collecting mailboxes...";

                            // Binds the item again as an EmailMessage to load its recipients, its
                            // sender and its Internet message id for the steps below.
                            EmailMessage email = EmailMessage.Bind(service, item.Id);
                            if (email != null)
                            {
                                // A cancel seen here skips everything, WritetoDatabase included. A
                                // cancel later on stops the loops, but the rows already gathered
                                // are still written at the end.
                                if (!MailDeliveryStatus.IsCanceled)
                                {
                                    // Builds the list of recipients to check. A plain mailbox is
                                    // added when Contains does not find it. A distribution list is
                                    // expanded through PowerShell and a contact group through EWS.
                                    // Entries of any other MailboxType are skipped, and Bcc
                                    // recipients are never read.
                                    List<EmailAddress> ListofSmtpAddress = new List<EmailAddress>();

                                    #region To,Cc recipient status

                                    #region To

                                    // Example: for To holding one mailbox and one distribution
                                    // list of three members, the list ends with four entries.
                                    // Group members are appended without the Contains test.
                                    foreach (EmailAddress mbr in email.ToRecipients)
                                    {
                                        if (mbr.MailboxType == MailboxType.Mailbox)
                                        {
                                            if (!ListofSmtpAddress.Contains(mbr))
                                            {
                                                ListofSmtpAddress.Add(mbr);
                                            }
                                        }
                                        else if (mbr.MailboxType == MailboxType.PublicGroup)
                                        {
                                            ExpandDistributionLists(mbr.Address, ref ListofSmtpAddress);
                                        }
                                        else if (mbr.MailboxType == MailboxType.ContactGroup)
                                        {
                                            ExpandContactGroup(service, mbr.Id, ref ListofSmtpAddress);
                                        }
                                    }

                                    #endregion

                                    #region Cc

                                    // Cc entries are appended to the same list after the To
                                    // entries and go through the same three-way test.
                                    foreach (EmailAddress mbr in email.CcRecipients)
                                    {
                                        if (mbr.MailboxType == MailboxType.Mailbox)
                                        {
                                            if (!ListofSmtpAddress.Contains(mbr))
                                            {
                                                ListofSmtpAddress.Add(mbr);
                                            }
                                        }
                                        else if (mbr.MailboxType == MailboxType.PublicGroup)
                                        {
                                            ExpandDistributionLists(mbr.Address, ref ListofSmtpAddress);
                                        }
                                        else if (mbr.MailboxType == MailboxType.ContactGroup)
                                        {
                                            ExpandContactGroup(service, mbr.Id, ref ListofSmtpAddress);
                                        }
                                    }

                                    #endregion

                                    #endregion

                                    // index counts only the recipients handled while no cancel is
                                    // set, and it feeds the progress text. For three recipients
                                    // the text reads 1 in 3, then 2 in 3, then 3 in 3.
                                    int index = 0;

                                    foreach (EmailAddress smtp in ListofSmtpAddress)
                                    {
                                        try
                                        {
                                            if (!MailDeliveryStatus.IsCanceled)
                                            {
                                                index++;
                                                MailboxText = string.Format("Current mailbox: {0}", smtp.Address);
                                                MailboxCount = string.Format("Processing mailbox: {0} in {1}", index, ListofSmtpAddress.Count);

                                                // Re-points the target service at this recipient and
                                                // sets the anchor header to the same address, so
                                                // requests route to that mailbox. Both values are
                                                // overwritten for the next recipient.
                                                targetservice.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, smtp.Address);
                                                try
                                                {
                                                    targetservice.HttpHeaders.Remove("X-AnchorMailbox");
                                                    targetservice.HttpHeaders.Add("X-AnchorMailbox", smtp.Address);
                                                }
                                                catch
                                                {
                                                }

                                                // Builds fld, the folders to search: the message
                                                // folder root first, then every folder under it,
                                                // fetched 100 at a time. For 250 folders the pages
                                                // start at offsets 0, 100 and 200, and MoreAvailable
                                                // is false after the third. A cancel ends the paging
                                                // with whatever has been collected so far.
                                                int offset = 0;
                                                const int pageSize = 100;
                                                FindFoldersResults folderResults = null;
                                                bool bMoreFolders = true;
                                                Collection<Folder> fld = new Collection<Folder>();



                                                // Binding the root also tests this recipient's
                                                // impersonation. A failure goes to the per-recipient
                                                // catch, which logs the address and moves on without
                                                // adding a row for this recipient.
                                                Folder folder1 = Folder.Bind(targetservice, WellKnownFolderName.MsgFolderRoot);
                                                fld.Add(folder1);
                                                bMoreFolders = true;
                                                FolderText = "Current folder: collecting folders";

                                                while (bMoreFolders)
                                                {
                                                    if (!MailDeliveryStatus.IsCanceled)
                                                    {
                                                        FolderView folderView = new FolderView(pageSize, offset);
                                                        // Deep traversal returns folders at every level
                                                        // below the root in one flat result, so nested
                                                        // subfolders are searched too.
                                                        folderView.Traversal = FolderTraversal.Deep;

                                                        folderResults = targetservice.FindFolders(WellKnownFolderName.MsgFolderRoot, folderView);
                                                        foreach (Microsoft.Exchange.WebServices.Data.Folder folderItem in folderResults.Folders)
                                                        {
                                                            try
                                                            {
                                                                fld.Add(folderItem);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(msClassName, "GetSelectedItemDetails 1", ex.Message);
                                                            }
                                                        }

                                                        if (!folderResults.MoreAvailable)
                                                        {
                                                            bMoreFolders = false;
                                                        }

                                                        if (bMoreFolders)
                                                        {
                                                            offset += pageSize;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        bMoreFolders = false;
                                                    }
                                                }


                                                // Searches each collected folder for copies of the
                                                // sent message, matched by Internet message id. That
                                                // id is the same in every mailbox, while EWS item
                                                // ids differ from one mailbox to another.
                                                FindItemsResults<Item> results = null;

                                                SearchFilter filter = new SearchFilter.IsEqualTo(EmailMessageSchema.InternetMessageId, email.InternetMessageId);
                                                int offSet = 0;
                                                int pageSze = 100;

                                                bool bMore = true;

                                                List<Item> items = new List<Item>();
                                                // bmailfound records whether any folder of this
                                                // recipient yielded a bound copy. When it stays
                                                // false, one placeholder row is written for the
                                                // recipient.
                                                bool bmailfound = false;

                                                try
                                                {
                                                    foreach (Microsoft.Exchange.WebServices.Data.Folder currentfolder in fld)
                                                    {
                                                        try
                                                        {
                                                            if (!MailDeliveryStatus.IsCanceled)
                                                            {
                                                                // Only folders whose FolderClass contains IPF.Note,
                                                                // the mail folder class, are searched. A folder with
                                                                // a null class, or one whose display name is Top of
                                                                // Information Store, is skipped.
                                                                if (currentfolder.DisplayName != "Top of Information Store" && currentfolder.FolderClass != null && currentfolder.FolderClass.Contains("IPF.Note"))
                                                                {
                                                                    #region Checking in delete items
                                                                    // Loads the folder's extended string property 26293
                                                                    // and rebuilds it as text. The result is used only
                                                                    // for the Is Deleted test further down.
                                                                    ExtendedPropertyDefinition itemfolder = new ExtendedPropertyDefinition(26293, MapiPropertyType.String);
                                                                    PropertySet Eprop = new PropertySet(BasePropertySet.FirstClassProperties);
                                                                    Eprop.Add(itemfolder);
                                                                    object val;
                                                                    currentfolder.Load(Eprop);
                                                                    // If the folder lacks the property, val stays null
                                                                    // and GetBytes throws. The per-folder catch then
                                                                    // logs the error and skips that folder's search.
                                                                    currentfolder.TryGetProperty(itemfolder, out val);
                                                                    // The text is written as UTF-16 bytes in dashed hex.
                                                                    // Every FE-FF byte pair in that hex is swapped for
                                                                    // 5C-00, the dashes are dropped, and
                                                                    // StringToByteArray turns the hex back into bytes,
                                                                    // which are read as UTF-16 text again.
                                                                    string result = Encoding.Unicode.GetString(StringToByteArray(BitConverter.ToString(Encoding.Unicode.GetBytes((string)val)).Replace("FE-FF", "5C-00").Replace("-", "")));
                                                                    #endregion

                                                                    FolderText = string.Format("Current folder: {0}", currentfolder.DisplayName);
                                                                    // items is cleared for each folder, so matches from
                                                                    // one folder are not turned into rows again for the
                                                                    // next.
                                                                    items.Clear();
                                                                    bMore = true;

                                                                    // FindItems applies the message-id filter on the
                                                                    // server, so only matching items come back. Paging
                                                                    // continues while MoreAvailable is true, moving
                                                                    // offSet on by pageSze.
                                                                    while (bMore)
                                                                    {
                                                                        ItemView view = new ItemView(pageSze, offSet);
                                                                        results = currentfolder.FindItems(filter, view);

                                                                        items.AddRange(results.Items);

                                                                        if (!results.MoreAvailable)
                                                                        {
                                                                            bMore = false;
                                                                        }

                                                                        if (bMore)
                                                                        {
                                                                            offSet = offSet + pageSze;
                                                                        }
                                                                    }

                                                                    if (items.Count > 0)
                                                                    {
                                                                        foreach (Item itm in items)
                                                                        {
                                                                            try
                                                                            {
                                                                                if (!MailDeliveryStatus.IsCanceled)
                                                                                {
                                                                                    if (itm is EmailMessage)
                                                                                    {

                                                                                        // Each match is bound again on the target service to
                                                                                        // read IsRead and the received time, and it becomes
                                                                                        // one Yes row. Copies kept in several folders give
                                                                                        // several rows for the same recipient.
                                                                                        EmailMessage targetemail = EmailMessage.Bind(targetservice, itm.Id);
                                                                                        if (targetemail != null)
                                                                                        {
                                                                                            bmailfound = true;

                                                                                            DataRow r = dt.NewRow();

                                                                                            // Sender, subject and times come from the
                                                                                            // recipient's copy. Recipient name and address come
                                                                                            // from the expanded list entry, not from the
                                                                                            // message.
                                                                                            r["Sender Address"] = targetemail.From.Address;
                                                                                            r["Sender Name"] = targetemail.From.Name;
                                                                                            r["Subject"] = targetemail.Subject;
                                                                                            // ToLocalTime converts both times to the machine's
                                                                                            // local zone, so the database holds local times.
                                                                                            r["Mail Sent Time"] = targetemail.DateTimeSent.ToLocalTime();
                                                                                            r["Internet Message Id"] = targetemail.InternetMessageId;
                                                                                            r["Recipient Address"] = smtp.Address;
                                                                                            r["Recipient Name"] = smtp.Name;
                                                                                            r["Is Received"] = "Yes";
                                                                                            r["Mail Received Time"] = targetemail.DateTimeReceived.ToLocalTime();

                                                                                            if (targetemail.IsRead)
                                                                                            {
                                                                                                r["Is Read"] = "Yes";
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                r["Is Read"] = "No";
                                                                                            }

                                                                                            // A copy counts as deleted when the rebuilt folder
                                                                                            // text contains "deleted items" in any letter case.
                                                                                            // Copies anywhere else get "No".
                                                                                            if (result.ToLower().Contains("deleted items"))
                                                                                            {
                                                                                                r["Is Deleted"] = "Yes";
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                r["Is Deleted"] = "No";
                                                                                            }
                                                                                            // AcceptChanges marks the row Unchanged at once.
                                                                                            // WritetoDatabase reads Rows directly, so the row
                                                                                            // state does not change what is written.
                                                                                            dt.Rows.Add(r);
                                                                                            dt.AcceptChanges();
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                            catch (Exception ex)
                                                                            {
                                                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(msClassName, "GetSelectedItemDetails 7", ex.Message);
                                                                            }
                                                                        }
                                                                    }

                                                                }
                                                            }

                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(msClassName, "GetSelectedItemDetails 2", ex.Message);
                                                        }

                                                    }
                                                    // When no folder yielded a copy, one row is built
                                                    // from the sender's message, with the three status
                                                    // columns set to the same text. Mail Received Time
                                                    // stays unset, which WritetoDatabase writes as NULL.
                                                    if (!bmailfound)
                                                    {
                                                        DataRow r = dt.NewRow();

                                                        r["Sender Address"] = email.From.Address;
                                                        r["Sender Name"] = email.From.Name;
                                                        r["Subject"] = email.Subject;
                                                        r["Mail Sent Time"] = email.DateTimeSent.ToLocalTime();
                                                        r["Internet Message Id"] = email.InternetMessageId;
                                                        r["Recipient Address"] = smtp.Address;
                                                        r["Recipient Name"] = smtp.Name;
                                                        r["Is Received"] = "Mail deleted permanently or not received";
                                                        r["Is Read"] = "Mail deleted permanently or not received";
                                                        r["Is Deleted"] = "Mail deleted permanently or not received";
                                                        dt.Rows.Add(r);
                                                        dt.AcceptChanges();
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Catches a failure of the folder-search loop as a
                                                    // whole. Rows already added for this recipient stay
                                                    // in dt.
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(msClassName, "GetSelectedItemDetails 3", ex.Message);
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // The log entry carries the recipient's address, so a
                                            // failed impersonation or bind can be traced to that
                                            // recipient. Processing goes on with the next one.
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(msClassName, "GetSelectedItemDetails - 4", new object[] { smtp.Address, " - ", ex.Message });
                                        }
                                    }

                                    // Writes all rows in one call once every recipient is done. If
                                    // that call fails, the collected rows are not kept anywhere
                                    // else.
                                    WritetoDatabase(dt);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Reached whenever CheckImpersonation returns false. It returns false on every
                    // exception, not only when rights are missing.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(msClassName, "GetSelectedItemDetails - 5", $"The connected user: {Valuestore.UserName} doesn't have the impersonation rights");
                }

                dt = null;
                exchangeMail = null;
                service = null;
                cred = null;
                targetservice = null;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(msClassName, "GetSelectedItemDetails - 6", ex.Message);
            }


        }


        /// <summary>
        /// Appends the members of a distribution group to the list by running
        /// Get-DistributionGroupMember over remote PowerShell. Without MFA, a runspace is opened
        /// for each call and released in finally. With MFA, one runspace is kept in
        /// Valuestore.RegularRunspace and reused across calls. Members are appended without a
        /// Contains test; an exception is logged, and the members added before it stay in the list.
        /// </summary>
        void ExpandDistributionLists(string smtpaddress, ref List<EmailAddress> ListofSmtpAddress)
        {
            PowerShell powerShell = null;
            Runspace runspace = null;
            try
            {
                string uri = "https://outlook.office365.com/powershell-liveid/";
                WSManConnectionInfo connectionInfo = null;
                try
                {

                    if (!Valuestore.UseMFA)
                    {
                        // OpenRunspace returns the runspace through its out parameter. If that
                        // runspace is Broken, Open is tried once.
                        Common.OpenRunspace(Valuestore.UserName, Valuestore.Password, uri, out runspace, connectionInfo, string.Empty);

                        if (runspace.RunspaceStateInfo.State == RunspaceState.Broken)
                        {
                            runspace.Open();
                        }
                    }
                    else
                    {
                        string pSHostname = string.Empty;
                        // The first MFA call creates the shared runspace and stores it, so later
                        // calls reuse it instead of connecting again.
                        if (Valuestore.RegularRunspace == null)
                        {
                            Common.ConnectToMFA(ref pSHostname, out runspace, string.Empty);
                            Valuestore.RegularRunspace = runspace;
                        }
                        else
                        {
                            runspace = Valuestore.RegularRunspace;
                            // A broken or closed shared runspace is discarded and replaced by a
                            // new connection, which is then shared for later calls.
                            if (runspace.RunspaceStateInfo.State == RunspaceState.Broken || runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                            {
                                try
                                {
                                    runspace.Dispose();
                                }
                                catch
                                {
                                }
                                Valuestore.RegularRunspace = null;
                                Common.ConnectToMFA(ref pSHostname, out runspace, string.Empty);
                                Valuestore.RegularRunspace = runspace;
                            }
                        }
                    }

                    // ResultSize unlimited asks for every member instead of the cmdlet's default
                    // result limit.
                    powerShell = PowerShell
                      .Create()
                      .AddCommand("Get-DistributionGroupMember");
                    powerShell.AddParameter("-Identity", smtpaddress);
                    powerShell.AddParameter("-ResultSize", "unlimited");
                    powerShell.Runspace = runspace;

                    // Invoke runs the command synchronously on the chosen runspace and returns one
                    // PSObject per member.
                    Collection<PSObject> results = powerShell.Invoke();

                    if (results != null && results.Count > 0)
                    {
                        foreach (PSObject result in results)
                        {
                            EmailAddress mbr = new EmailAddress();
                            // If a member lacks DisplayName or primarysmtpaddress, the lookup or
                            // its ToString throws. The loop then ends at the inner catch, and the
                            // members added before it are kept.
                            mbr.Name = result.Properties["DisplayName"].Value.ToString();

                            // The primary SMTP address is preferred. WindowsLiveId is used only
                            // when the primary address is an empty string.
                            string WindowsLiveID = result.Properties["primarysmtpaddress"].Value.ToString();
                            if (!string.IsNullOrEmpty(WindowsLiveID))
                            {
                                mbr.Address = WindowsLiveID;
                            }
                            else
                            {
                                mbr.Address = result.Properties["WindowsLiveId"].Value.ToString();
                            }

                            mbr.RoutingType = "SMTP";

                            ListofSmtpAddress.Add(mbr);
                        }
                    }

                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(msClassName, "ExpandDistributionLists", ex.Message);
                }


            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(msClassName, "ExpandDistributionLists", ex.Message);
            }
            finally
            {
                // Only the per-call runspace of the non-MFA path is released, so the shared MFA
                // runspace stays open for the next expansion. The PowerShell object is disposed in
                // both modes.
                if (!Valuestore.UseMFA && runspace != null)
                {
                    runspace.Dispose();
                    runspace.Close();
                    runspace = null;
                }
                if (powerShell != null)
                {
                    powerShell.Dispose();
                    powerShell = null;
                }
            }
        }

        /// <summary>
        /// Expands a contact group through EWS on the service that is impersonating the sender
        /// mailbox, where the message's group entry lives. Public-group members go through
        /// ExpandDistributionLists. Every other member, nested contact groups included, is added
        /// as-is when Contains does not find it. Any failure is logged, and the members added
        /// before it stay.
        /// </summary>
        void ExpandContactGroup(ExchangeService service, ItemId groupId, ref List<EmailAddress> ListofSmtpAddress)
        {
            try
            {
                foreach (EmailAddress smtp in service.ExpandGroup(groupId).Members)
                {
                    if (smtp.MailboxType == MailboxType.PublicGroup)
                    {
                        ExpandDistributionLists(smtp.Address, ref ListofSmtpAddress);
                    }
                    else
                    {
                        if (!ListofSmtpAddress.Contains(smtp))
                        {
                            ListofSmtpAddress.Add(smtp);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(msClassName, "ExpandContactGroup", ex.Message);

            }
        }

        /// <summary>
        /// Inserts each DataTable row into MailRecipientStatus, one parameterised INSERT per row,
        /// on the connection that DatabaseSettings returns for the tenant. A row that fails is
        /// logged and skipped, so one bad row does not stop the rest. The connection is closed and
        /// disposed at the end, so it is not usable afterwards.
        /// </summary>
        void WritetoDatabase(DataTable content)
        {
            try
            {
                string tablename = "MailRecipientStatus";

                DatabaseSettings settings = new DatabaseSettings();

                string servername = string.Empty;
                string databasename = string.Empty;
                string user = string.Empty;
                short databasetype = 0;
                short enabledatatable = 0;

                string sTenantName = Valuestore.TenantName;

                // The settings path is the log folder from Common, a fixed settings folder and
                // ServerSettings.XML. TableCreate builds the same path, so both methods reach the
                // same database.
                string path = string.Format(@"{0}\{1}\{2}.XML", Common.getLogFOlder(), "Pelvera Office 365 Management Suite Settings", "ServerSettings");


                // The returned object is used without Open, so the settings call has to hand the
                // connection over already open. The ref values it fills are not read in this
                // method.
                object constring = settings.GetSqlServerSettingsFromXML(path, ref databasetype, ref servername, ref databasename, ref user, ref enabledatatable, sTenantName);


                // SQL Server is chosen when the object's ToString text contains "sqlconnection" in
                // any case; anything else is cast to SQLiteConnection. A null result throws at
                // ToString and is logged by the outer catch.
                if (constring.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection connection = (SqlConnection)constring;

                    try
                    {
                        // With the eleven DataTable columns the command reads INSERT INTO
                        // [MailRecipientStatus] ([Sender Address], ..., [Is Deleted] ) VALUES
                        // (@p0, ..., @p10 ). Parameters follow the DataTable column order.
                        foreach (DataRow row in content.Rows)
                        {
                            try
                            {
                                StringBuilder sb = new StringBuilder();
                                sb.Append(string.Format("INSERT INTO [{0}] ", tablename));
                                sb.Append("(");

                                foreach (DataColumn column in content.Columns)
                                {
                                    try
                                    {
                                        sb.Append(string.Format("[{0}], ", column.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(msClassName, "WritetoDatabase 1", ex.Message);
                                    }
                                }

                                // Length-2 points at the last comma of the trailing ", ". Only the
                                // comma is removed, which leaves a space before the closing
                                // parenthesis.
                                sb.Remove(sb.Length - 2, 1);

                                sb.Append(")");

                                sb.Append(" VALUES (");

                                List<SqlParameter> parameters = new List<SqlParameter>();
                                foreach (DataColumn column in content.Columns)
                                {
                                    object newval = row[column.ColumnName];

                                    // Empty strings and unset cells are both stored as NULL, since
                                    // an unset cell holds DBNull, whose ToString is empty. Dates
                                    // and other non-empty values pass through unchanged.
                                    if (newval.ToString() == "")
                                        newval = DBNull.Value;

                                    // Names follow the count already added, so the first column
                                    // gets @p0 and the eleventh gets @p10.
                                    string paramName = string.Format("@p{0}", parameters.Count);
                                    parameters.Add(new SqlParameter(paramName, newval));
                                    sb.Append(string.Format("{0}, ", paramName));
                                }

                                sb.Remove(sb.Length - 2, 1);

                                string query = sb.Append(")").ToString();
                                // Collapses doubled brackets that would come from a column name
                                // already wrapped in brackets, so each identifier is quoted once.
                                if (query.ToLower().Contains("[["))
                                {
                                    query = query.Replace("[[", "[");
                                }
                                if (query.ToLower().Contains("]]"))
                                {
                                    query = query.Replace("]]", "]");
                                }

                                SqlCommand comm2 = new SqlCommand(query, connection);
                                comm2.Parameters.AddRange(parameters.ToArray());
                                comm2.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(msClassName, "writetodatabase 2", ex.Message);
                            }
                        }
                        // Closes and disposes the connection once every row has been tried, then
                        // returns without reaching the SQLite branch.
                        connection.Close();
                        connection.Dispose();
                        return;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(msClassName, "writetodatabase 3", ex.Message);
                        return;
                    }
                }
                else
                {
                    // Uses the same statement text and parameter naming as the SQL Server branch,
                    // built with SQLite types. SQLite accepts the bracketed identifiers.
                    SQLiteConnection connection = (SQLiteConnection)constring;
                    try
                    {
                        foreach (DataRow row in content.Rows)
                        {
                            try
                            {
                                StringBuilder sb = new StringBuilder();
                                sb.Append(string.Format("INSERT INTO [{0}] ", tablename));
                                sb.Append("(");

                                foreach (DataColumn column in content.Columns)
                                {
                                    try
                                    {
                                        sb.Append(string.Format("[{0}], ", column.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(msClassName, "WritetoDatabase 4", ex.Message);
                                    }
                                }

                                sb.Remove(sb.Length - 2, 1);

                                sb.Append(")");

                                sb.Append(" VALUES (");

                                List<SQLiteParameter> parameters = new List<SQLiteParameter>();
                                foreach (DataColumn column in content.Columns)
                                {
                                    object newval = row[column.ColumnName];

                                    if (newval.ToString() == "")
                                        newval = DBNull.Value;

                                    string paramName = string.Format("@p{0}", parameters.Count);
                                    parameters.Add(new SQLiteParameter(paramName, newval));
                                    sb.Append(string.Format("{0}, ", paramName));
                                }

                                sb.Remove(sb.Length - 2, 1);

                                string query = sb.Append(")").ToString();
                                if (query.ToLower().Contains("[["))
                                {
                                    query = query.Replace("[[", "[");
                                }
                                if (query.ToLower().Contains("]]"))
                                {
                                    query = query.Replace("]]", "]");
                                }

                                SQLiteCommand comm2 = new SQLiteCommand(query, connection);
                                comm2.Parameters.AddRange(parameters.ToArray());
                                comm2.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(msClassName, "writetodatabase 5", ex.Message);
                            }
                        }
                        connection.Close();
                        connection.Dispose();
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(msClassName, "writetodatabase 6", ex.Message);
                    }
                    return;
                }




            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(msClassName, "WritetoDatabase 7", ex.Message);
            }
        }
        /// <summary>
        /// Turns a hex string without separators into bytes, two characters per byte: "0A1B" gives
        /// 0x0A and 0x1B. An odd length throws on the last Substring, and a pair that is not hex
        /// throws in Convert.ToByte. The caller passes only hex built from whole bytes.
        /// </summary>
        private static byte[] StringToByteArray(String hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < hex.Length; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }
            return bytes;
        }
        /// <summary>
        /// Builds the in-memory result table: eleven columns, the two time columns typed DateTime
        /// and the rest strings. Names and order must match MailRecipientStatus as TableCreate
        /// creates it, because WritetoDatabase uses them as the INSERT column list.
        /// </summary>
        DataTable ReturnDatatable()
        {
            DataTable dataTable = new DataTable();
            try
            {
                dataTable.Columns.Add("Sender Address");
                dataTable.Columns.Add("Sender Name");
                dataTable.Columns.Add("Subject");
                dataTable.Columns.Add("Mail Sent Time", typeof(DateTime));
                dataTable.Columns.Add("Internet Message Id");
                dataTable.Columns.Add("Recipient Address");
                dataTable.Columns.Add("Recipient Name");
                dataTable.Columns.Add("Is Received");
                dataTable.Columns.Add("Mail Received Time", typeof(DateTime));
                dataTable.Columns.Add("Is Read");
                dataTable.Columns.Add("Is Deleted");

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(msClassName, "ReturnDatatable", ex.Message);
            }

            return dataTable;
        }
        /// <summary>
        /// Makes sure MailRecipientStatus exists and deletes its rows. It uses SQL Server when
        /// enabledatatable is 1 and SQLite when it is 2; any other value does nothing. A failed
        /// delete is ignored, and a failed create is logged.
        /// </summary>
        void TableCreate()
        {
            try
            {
                DatabaseSettings settings = new DatabaseSettings();

                string servername = string.Empty;
                string databasename = string.Empty;
                string user = string.Empty;
                short databasetype = 0;
                short enabledatatable = 0;

                string sTenantName = Valuestore.TenantName;

                string path = string.Format(@"{0}\{1}\{2}.XML", Common.getLogFOlder(), "Pelvera Office 365 Management Suite Settings", "ServerSettings");


                object constring = settings.GetSqlServerSettingsFromXML(path, ref databasetype, ref servername, ref databasename, ref user, ref enabledatatable, sTenantName);


                // enabledatatable is filled through its ref parameter by
                // GetSqlServerSettingsFromXML. The connection is used without Open, so it has to
                // arrive open.
                if (enabledatatable == 1)
                {
                    SqlConnection constrings = (SqlConnection)constring;


                    // Creates the table only when sysobjects has no entry of that name. Text
                    // columns are nvarchar(max) and the two times are datetime, matching the
                    // DataTable layout.
                    using (SqlCommand myCommand = new SqlCommand("If not exists (select name from sysobjects where name = 'MailRecipientStatus') CREATE TABLE MailRecipientStatus([Sender Address] nvarchar(max), [Sender Name] nvarchar(max), [Subject] nvarchar(max),[Mail Sent Time] datetime, [Internet Message Id] nvarchar(max), [Recipient Address] nvarchar(max), [Recipient Name] nvarchar(max), [Is Received] nvarchar(max), [Mail Received Time] datetime, [Is Read] nvarchar(max), [Is Deleted] nvarchar(max))", constrings))
                    {
                        myCommand.ExecuteNonQuery();
                    }
                    try
                    {
                        // Removes every row left by earlier runs, so the table holds only the
                        // results for the message checked now.
                        using (SqlCommand myCommand = new SqlCommand("Delete from [dbo].[MailRecipientStatus]", constrings))
                        {
                            myCommand.ExecuteNonQuery();
                        }
                    }
                    catch
                    {
                    }
                    constrings.Close();
                    constrings.Dispose();

                }
                else if (enabledatatable == 2)
                {
                    SQLiteConnection cons = (SQLiteConnection)constring;
                    // The IF NOT EXISTS form does the same existence check in SQLite. SQLite maps
                    // the nvarchar and datetime type names by affinity.
                    using (SQLiteCommand myCommand = new SQLiteCommand("CREATE TABLE If not exists MailRecipientStatus([Sender Address] nvarchar, [Sender Name] nvarchar, [Subject] nvarchar,[Mail Sent Time] datetime, [Internet Message Id] nvarchar, [Recipient Address] nvarchar, [Recipient Name] nvarchar, [Is Received] nvarchar, [Mail Received Time] datetime, [Is Read] nvarchar, [Is Deleted] nvarchar)", cons))
                    {
                        myCommand.ExecuteNonQuery();
                    }
                    try
                    {
                        using (SQLiteCommand myCommand = new SQLiteCommand("Delete from MailRecipientStatus", cons))
                        {
                            myCommand.ExecuteNonQuery();
                        }
                    }
                    catch
                    {
                    }
                    cons.Close();
                    cons.Dispose();
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(msClassName, "TableCreate", ex.Message);
            }
        }
        #endregion

        #region Get Date Range
        /// <summary>
        /// This will return a string that holds the date range based on the date range filter option selected in the UI.
        /// </summary>
        /// <param name="condition">This will be one of the below options from the UI. Yesterday, Today, In the last 7 days, Last week, This week, Last month, This month,
        /// Specific date,Between dates,IDs in between</param>
        /// <param name="value">The date if a specific date filter is selected in the UI.</param>
        /// <returns>a string that holds the date range as a string</returns>
        public string GetDateRange(string condition, string value)
        {
            // Each case gives midnight-based dates in MM/dd/yyyy HH:mm:ss form, so every computed
            // time part is 00:00:00, and ranges read "from to to". A null condition throws at
            // ToLower, is logged, and the result is an empty string.
            string datevalue = string.Empty;
            try
            {


                switch (condition.ToLower())
                {
                    case "yesterday":
                        // "/" in the format stands for the current culture's date separator, so
                        // the output follows the machine's culture.
                        datevalue = DateTime.Now.AddDays(-1).Date.ToString("MM/dd/yyyy HH:mm:ss");
                        break;
                    case "today":
                        datevalue = DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss");
                        break;
                    case "in the last 7 days":
                        // Runs from midnight seven days back to today's midnight.
                        DateTime from = DateTime.Now.AddDays(-7).Date;
                        datevalue = string.Format("{0} to {1}", from.Date.ToString("MM/dd/yyyy HH:mm:ss"), DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                        break;
                    case "last week":
                        // Steps back from today to the latest Sunday, today included; on a
                        // Wednesday that is three days back. Last week is then the Sunday seven
                        // days before it through the Saturday just before it, seven dates in all.
                        DayOfWeek dayOfWeek = DayOfWeek.Sunday;
                        DateTime Now = DateTime.Today;

                        while (Now.DayOfWeek != dayOfWeek) Now = Now.AddDays(-1);

                        DateTime FirstDate = Now.AddDays(-7);
                        DateTime LastDate = Now.AddDays(-1);

                        datevalue = string.Format("{0} to {1}", FirstDate.Date.ToString("MM/dd/yyyy HH:mm:ss"), LastDate.Date.ToString("MM/dd/yyyy HH:mm:ss"));

                        break;
                    case "this week":
                        // Uses the same Sunday search. This week runs from that Sunday to the
                        // Saturday six days later, which can still lie ahead.
                        DayOfWeek dayOfWeek1 = DayOfWeek.Sunday;
                        DateTime Now1 = DateTime.Today;

                        while (Now1.DayOfWeek != dayOfWeek1) Now1 = Now1.AddDays(-1);

                        DateTime FirstDate1 = Now1;
                        DateTime LastDate1 = Now1.AddDays(6);


                        datevalue = string.Format("{0} to {1}", FirstDate1.Date.ToString("MM/dd/yyyy HH:mm:ss"), LastDate1.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                        break;
                    case "last month":
                        // AddMonths(-1) handles the year change: in January it gives December of
                        // the year before. DaysInMonth then supplies the last day, 28 or 29 for
                        // February.
                        DateTime lastMonth = DateTime.Now.AddMonths(-1);
                        var FirstDate2 = new DateTime(lastMonth.Year, lastMonth.Month, 1);
                        var LastDate2 = new DateTime(lastMonth.Year, lastMonth.Month, DateTime.DaysInMonth(lastMonth.Year, lastMonth.Month));

                        datevalue = string.Format("{0} to {1}", FirstDate2.Date.ToString("MM/dd/yyyy HH:mm:ss"), LastDate2.Date.ToString("MM/dd/yyyy HH:mm:ss"));

                        break;
                    case "this month":
                        // Runs from the first to the last day of the current month; the end date
                        // may still lie ahead.
                        var FirstDate3 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        var LastDate3 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));

                        datevalue = string.Format("{0} to {1}", FirstDate3.Date.ToString("MM/dd/yyyy HH:mm:ss"), LastDate3.Date.ToString("MM/dd/yyyy HH:mm:ss"));

                        break;
                    default:

                        // Any other condition passes the UI value through unchanged, so the caller
                        // gets back whatever text it supplied.
                        datevalue = value;

                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(msClassName, "GetDateRange", ex.Message);
            }
            return datevalue;
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Set as the process-wide certificate callback. Returns true only when the TLS handshake
        /// reported no policy errors, so the standard chain and name checks decide.
        /// </summary>
        private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
        /// <summary>
        /// Tests whether the service may impersonate the address by binding that mailbox's Junk
        /// Email folder. Any exception, from missing rights, a wrong address or a network fault
        /// alike, is logged and gives false. On success the service is left impersonating the
        /// address, with its anchor header set.
        /// </summary>
        bool CheckImpersonation(ExchangeService service, string smtpaddress)
        {
            try
            {
                service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, smtpaddress);
                try
                {
                    service.HttpHeaders.Remove("X-AnchorMailbox");
                    service.HttpHeaders.Add("X-AnchorMailbox", smtpaddress);
                }
                catch
                {
                }
                // The bound folder itself is not used; only whether Bind throws matters.
                Folder folder = Folder.Bind(service, WellKnownFolderName.JunkEmail);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(msClassName, "CheckImpersonation", ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Returns the system default proxy for the EWS services. When it has an address, the
        /// process's default network credentials are attached, and a copy is installed as
        /// WebRequest.DefaultWebProxy, which changes the proxy for later WebRequests in the
        /// process. Without an address, the proxy is returned as it is.
        /// </summary>
        private static WebProxy setProxy()
        {
            WebProxy proxy = WebProxy.GetDefaultProxy();
            try
            {
                if (proxy.Address != null)
                {
                    proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    WebRequest.DefaultWebProxy = new WebProxy(proxy.Address, proxy.BypassProxyOnLocal, proxy.BypassList, proxy.Credentials);
                }

            }
            catch (System.Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ProcessDeliveryDetails", "setProxy()", ex.Message);
            }
            return proxy;
        }
        #endregion
    }


}
