/*
 * Reads the Inbox conversations of each mapped user through EWS, measures how long the selected
 * mailbox took to answer incoming messages, and stores the results per user before one final
 * report export. EnumerateConversation parses the user selection and the first date filter, clears
 * storage once, then opens a fresh service per user, impersonating where it can. Each
 * conversation's messages are walked node by node, pairing an incoming message with the next
 * message from the selected mailbox, with the start optionally moved into working hours. Ids of
 * kept conversations are shared across users, and any stored user triggers the export.
 */
using IxneVio;
using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Data;
using Microsoft.Exchange.WebServices.Data;
using System.Globalization;
using Pelvera.Office.Application.Logging;

namespace ExchangeReports
{
    partial class BounceMailReader
    {
        /// <summary>
        /// Only lstProperty[0] and lstIgnoreDays[0] are read. UserName picks the one user that may
        /// be read without impersonation, and it is passed to the export together with Password,
        /// lstRecAcc, exVal and xmlData; Password, lstRecAcc and xmlData are used nowhere else
        /// here. IsInternalFix has three states. With null, no conversation is ever walked. With
        /// false, every conversation is walked. With true, a conversation is walked only when one
        /// of its senders lies outside the signed-in domain.
        /// </summary>
        public void EnumerateConversation(string UserName, string Password, List<IxneVio.ConversationFilterValue> lstProperty, List<IxneVio.Holiday> lstIgnoreDays, string exVal, List<IxneVio.AllRecordAccord> lstRecAcc, bool? IsInternalFix, ExchgTaskRunner.XmlDetails xmlData)
        {
            try
            {
                // strUserSelection is split on '%': the part before it names the mailbox and mode,
                // and the part after it is the selected object. Both parts are trimmed. Without a
                // '%', reading index 1 throws, and the run ends under the outer catch.
                string structValues = PgConversationInitial.strUserSelection.Split('%')[0].Trim();
                // The selected object is later looked up as a whole entry in each conversation's
                // GlobalUniqueSenders and UniqueRecipients lists. That lookup decides which
                // conversations are measured and which single-message conversations are listed.
                string strSelectedObject = PgConversationInitial.strUserSelection.Split('%')[1].Trim();
                // The values are separated by "[FENNODEX]". The last part is the mailbox measured
                // and the first part selects the mode. With a single part, both get the same text.
                string strMailbox = structValues.Split(new string[] { "[FENNODEX]" }, StringSplitOptions.None).Last();
                // When firstBox is exactly "Mailbox" the code runs in mailbox mode. No send-as
                // users are generated and impersonationId stays empty. Every multi-message
                // conversation is measured, not only those where the selected object sent mail.
                string firstBox = structValues.Split(new string[] { "[FENNODEX]" }, StringSplitOptions.None).First();

                // Both bounds default to the current time. They only matter in range mode, because
                // the two 'on or …' modes pass every range test below through an OR.
                DateTime sDT = DateTime.Now;
                DateTime eDT = DateTime.Now;
                // The mode test here ignores case. In range mode, FieldDate holds the start and
                // end separated by '&', and each is parsed with Convert.ToDateTime in the current
                // culture. Both ends are inclusive and compared as full date-times. An end given
                // without a time of day parses to midnight, so later messages on that day fall
                // outside the range.
                if ((lstProperty[0].FieldValue.ToLower() != "on or after") && (lstProperty[0].FieldValue.ToLower() != "on or before"))
                {
                    sDT = Convert.ToDateTime(lstProperty[0].FieldDate.Split('&')[0].Trim());
                    eDT = Convert.ToDateTime(lstProperty[0].FieldDate.Split('&')[1].Trim());
                }
                // Outside mailbox mode, GenerateSendAsUsers receives the mailbox part of the
                // selection before the user map is built. In mailbox mode it is not called.
                if (firstBox != "Mailbox")
                {
                    GenerateSendAsUsers(firstBox);
                }
                // Each key of the map is a user address. It becomes the impersonation target, the
                // anchor-mailbox header value and the UserMailID default of all three tables.
                // Outside mailbox mode it is also the impersonationId. The values of the pairs are
                // not read here.
                var usersCon = BuildUserMap();
                // lstRecConversation lives for the whole run, across all users. It collects the
                // ids of conversations whose measured rows were kept. The listing branch for
                // unmeasured conversations checks it so that it does not add such a conversation a
                // second time.
                List<string> lstRecConversation = new List<string>();
                // isExist becomes true as soon as any user ends with at least one response row. It
                // alone decides whether the export runs after the user loop.
                bool isExist = false;
                ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                // Storage is cleared once, before the user loop. Every CreateStorageTables call of
                // this run comes after this clear.
                ClearStorageTables();
                foreach (KeyValuePair<string, string> valuePair in usersCon)
                {
                    int iCount = 0;
                    // A new service is created for every user. The impersonated id and the headers
                    // set below therefore apply only to this user's calls.
                    ExchangeService service = CreateExchangeService();
                    string impersonationId = string.Empty;
                    // impersonationId stays empty in mailbox mode, and the sender tests below
                    // treat an empty id as matching no one. Outside mailbox mode it holds the user
                    // key, and messages sent from that address get no Nil, SentOut or First
                    // Arrived rows.
                    if (firstBox != "Mailbox")
                    {
                        impersonationId = valuePair.Key;
                    }
                    // The response table gets one row per recorded message event. SentIN marks an
                    // incoming message that opens a wait. SentOut marks a mailbox message sent
                    // while no wait is open. Nil marks an incoming message left unanswered. A
                    // measured row carries the formatted reply time. The UserMailID default stamps
                    // every new row with the current user.
                    DataTable dtConversationEnu = new DataTable();
                    dtConversationEnu.TableName = "ConversationResponse_tbl";
                    dtConversationEnu.Columns.Add("UserMailID", typeof(string));
                    dtConversationEnu.Columns["UserMailID"].DefaultValue = valuePair.Key;
                    dtConversationEnu.Columns.Add("ConID", typeof(string));
                    dtConversationEnu.Columns.Add("SubConID", typeof(string));
                    dtConversationEnu.Columns.Add("Subject", typeof(string));
                    dtConversationEnu.Columns.Add("Sender", typeof(string));
                    dtConversationEnu.Columns.Add("ArrivedOn", typeof(DateTime));
                    dtConversationEnu.Columns.Add("ResponseTime", typeof(string));
                    dtConversationEnu.Columns.Add("ItemID", typeof(string));

                    // The information table holds at most one summary row per conversation. The
                    // row has the first and last reply times, the longest and shortest reply with
                    // their arrival and reply stamps, and the conversation's life span. Every
                    // column is a string, including the times.
                    DataTable dtConversationTemp = new DataTable();
                    dtConversationTemp.TableName = "ConversationInformation_tbl";
                    dtConversationTemp.Columns.Add("UserMailID", typeof(string));
                    dtConversationTemp.Columns["UserMailID"].DefaultValue = valuePair.Key;
                    dtConversationTemp.Columns.Add("ConID", typeof(string));
                    dtConversationTemp.Columns.Add("SubConID", typeof(string));
                    dtConversationTemp.Columns.Add("FirstResponse", typeof(string));
                    dtConversationTemp.Columns.Add("LastResponse", typeof(string));
                    dtConversationTemp.Columns.Add("PeriodOfTopMost", typeof(string));
                    dtConversationTemp.Columns.Add("TopmostResponseTime", typeof(string));
                    dtConversationTemp.Columns.Add("PeriodOfLeastResponse", typeof(string));
                    dtConversationTemp.Columns.Add("LeastResponseTime", typeof(string));
                    dtConversationTemp.Columns.Add("LifeOfConversation", typeof(string));

                    // The item table records item ids by role. First Arrived, First Sent and Last
                    // Arrived are each written at most once per conversation, guarded by an Any
                    // check on ConID and ItemName. Long Response and Short Response rows are added
                    // together when a summary is built.
                    DataTable dtConversationItemId = new DataTable();
                    dtConversationItemId.TableName = "ConversationItemID_tbl";
                    dtConversationItemId.Columns.Add("UserMailID", typeof(string));
                    dtConversationItemId.Columns["UserMailID"].DefaultValue = valuePair.Key;
                    dtConversationItemId.Columns.Add("ConID", typeof(string));
                    dtConversationItemId.Columns.Add("SubConID", typeof(string));
                    dtConversationItemId.Columns.Add("ItemName", typeof(string));
                    dtConversationItemId.Columns.Add("ItemID", typeof(string));
                    dtConversationItemId.Columns.Add("ItemSubject", typeof(string));
                    dtConversationItemId.Columns.Add("ItemArrival", typeof(DateTime));
                    try
                    {
                        // If impersonation is not possible, the service runs as the signed-in
                        // account, so only that account's own Inbox is read; other users are skipped.
                        if (TryImpersonateUser(service, valuePair.Key))
                        {
                            // With impersonation set, the EWS calls below act on this user's
                            // mailbox, and the X-AnchorMailbox header is set to the same address.
                            service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, valuePair.Key);
                            try
                            {
                                // The header is removed before it is added, so Add succeeds even
                                // when the header is already present. Any exception here is
                                // swallowed, and the calls go ahead with the impersonated id
                                // alone.
                                service.HttpHeaders.Remove("X-AnchorMailbox");
                                service.HttpHeaders.Add("X-AnchorMailbox", valuePair.Key);
                            }
                            catch { }
                        }
                        else
                        {
                            // The impersonated id is cleared so that calls run under the service's
                            // own account. The user key is compared with UserName without regard
                            // to case. The continue also skips the storage step for this user,
                            // whose tables are still empty at that point.
                            service.ImpersonatedUserId = null;
                            if (!string.Equals(valuePair.Key, UserName, StringComparison.OrdinalIgnoreCase))
                                continue;
                        }

                        // Only one page is read: up to 1000 conversations from offset 0 of the
                        // Inbox. Nothing pages further, so conversations beyond the first 1000 are
                        // never seen.
                        ConversationIndexedItemView conView = new ConversationIndexedItemView(1000, 0, OffsetBasePoint.Beginning);
                        ICollection<Conversation> conversations = service.FindConversation(conView, WellKnownFolderName.Inbox);
                        var countList = (from con in conversations select con.GlobalUniqueSenders.Contains(strSelectedObject)).Count();
                        foreach (Conversation conVal in conversations)
                        {
                            try
                            {
                                // && binds tighter than ||, so the test reads as (more than one
                                // message, the selected object among the senders, and not mailbox
                                // mode) or (mailbox mode and more than one message). Example: a
                                // three-message conversation whose senders lack the selected
                                // object is measured in mailbox mode but is only listed otherwise.
                                // A one-message conversation always goes to the listing branch.
                                if ((conVal.GlobalMessageCount != 1) && conVal.GlobalUniqueSenders.Contains(strSelectedObject) && firstBox != "Mailbox" || (firstBox == "Mailbox" && conVal.GlobalMessageCount != 1))
                                {
                                    iCount++;

                                    string strSubConID = null;
                                    // SubConID is the last 23 characters of the conversation's
                                    // UniqueId, trimmed. An id shorter than 23 characters makes
                                    // Substring throw, and the conversation is skipped under III.
                                    int s1 = conVal.Id.UniqueId.Length - 23;
                                    strSubConID = conVal.Id.UniqueId.Substring(s1).Trim();
                                    // These are per-conversation accumulators in minutes.
                                    // ConversationPeriod sums every measured reply,
                                    // ConversationOldestPeriod keeps the longest and
                                    // ConversationCrispestPeriod the shortest. The start and reply
                                    // stamps that set the longest and shortest are kept as text
                                    // beside them. dtFirstDate marks an open wait and dtLastDate
                                    // its reply; MinValue means unset.
                                    double ConversationPeriod = 0;
                                    double ConversationOldestPeriod = 0;
                                    double ConversationCrispestPeriod = 0;
                                    string StrConversationOldestStartTime = string.Empty;
                                    string StrConversationOldestResponseTime = string.Empty;
                                    string StrConversationCrispestStartTime = string.Empty;
                                    string StrConversationCrispestResponseTime = string.Empty;
                                    DateTime dtFirstDate = DateTime.MinValue;
                                    DateTime dtLastDate = DateTime.MinValue;
                                    // ConversationFirstArrived describes the previous incoming
                                    // message, as do strReplyMsgID, strReplyItemIDPrev and
                                    // strReplyActionKey. When a later incoming message shows that
                                    // the previous one got no reply, a Nil row can then be written
                                    // for it.
                                    DateTime ConversationFirstArrived = DateTime.MinValue;
                                    // conRecord collects the summary values as formatted text.
                                    // FirstResponse and LastResponse are kept as the earliest and
                                    // latest reply by parsing the stored text back for each
                                    // comparison.
                                    ConversationRecord conRecord = new ConversationRecord();
                                    conRecord.Title = conVal.Topic;
                                    ConversationRequest cr = new ConversationRequest();
                                    cr.ConversationId = conVal.Id.UniqueId;
                                    Collection<ConversationRequest> conversationRequestCollection = new Collection<ConversationRequest>();
                                    conversationRequestCollection.Add(cr);
                                    PropertySet properties = new PropertySet(BasePropertySet.FirstClassProperties);
                                    properties.Add(ItemSchema.TextBody);
                                    properties.Add(ItemSchema.DateTimeReceived);
                                    properties.Add(ItemSchema.DateTimeReceived);
                                    properties.Add(EmailMessageSchema.From);
                                    properties.Add(ItemSchema.InReplyTo);
                                    properties.Add(EmailMessageSchema.Sender);
                                    properties.Add(ItemSchema.IsFromMe);
                                    // This list is passed to GetConversationItems as its
                                    // folders-to-ignore argument. Items in Deleted Items, Drafts
                                    // and Contacts are therefore left out of the returned nodes.
                                    Collection<FolderId> emailFoldersToRetrieve = new Collection<FolderId>() { WellKnownFolderName.DeletedItems, WellKnownFolderName.Drafts, WellKnownFolderName.Contacts };

                                    // One request is sent for this conversation, so a single
                                    // response is expected. The nodes come back in descending tree
                                    // order, and the walk below reverses them.
                                    ServiceResponseCollection<GetConversationItemsResponse> itemResponses = service.GetConversationItems(conversationRequestCollection, properties, emailFoldersToRetrieve, ConversationSortOrder.TreeOrderDescending);
                                    string strReplyActionKey = string.Empty;
                                    string strReplyMsgID = string.Empty;
                                    string strReplyItemIDPrev = string.Empty;
                                    // strLastItemID and strReplyTimePrev are overwritten on every
                                    // node walked, before any filter. After the walk they describe
                                    // the final node, which becomes the Last Arrived item. isFirst
                                    // lets only the first node walked set conArrval.
                                    string strLastItemID = string.Empty;
                                    DateTime strReplyTimePrev = DateTime.MinValue;
                                    bool isFirst = false;
                                    DateTime conArrval = DateTime.Now;
                                    foreach (GetConversationItemsResponse response in itemResponses)
                                    {
                                        try
                                        {
                                            // iHistoryCount starts at the node count and drops by
                                            // one for each non-delivery report met.
                                            // iHistoryMailCount counts the other messages. Equal
                                            // values mark the current message as the last one
                                            // counted. Example: with four nodes where the second
                                            // is a report, the count drops to three there, so the
                                            // fourth node, as the third counted message, is the
                                            // last.
                                            int iHistoryCount = response.Conversation.ConversationNodes.Count();
                                            int iHistoryMailCount = 0;
                                            bool isConExist = false;
                                            bool is1to1Con = false;
                                            string strInnerMail = string.Empty;
                                            string strInnerMailDate = string.Empty;
                                            bool isInternalFailed = false;
                                            bool? IsInternalFixtmp = IsInternalFix;
                                            const bool bTrue = true;
                                            // With IsInternalFix true, each node's first item must
                                            // be an EmailMessage. Its lower-cased sender address
                                            // is searched for the text after '@' in
                                            // Valuestore.UserName. One address without that text
                                            // marks the test failed and stops the scan. A UserName
                                            // without '@', or a first item that is not an
                                            // EmailMessage, throws and skips the response under
                                            // II.
                                            if (IsInternalFixtmp == bTrue && IsInternalFixtmp != null)
                                            {
                                                foreach (var itemFix in response.Conversation.ConversationNodes.AsEnumerable().Select(n => n.Items).ToList())
                                                {
                                                    if (!(itemFix.First() as EmailMessage).From.Address.ToLower().Contains(Valuestore.UserName.Split('@')[1].Trim()))
                                                    {
                                                        isInternalFailed = true;
                                                        break;
                                                    }
                                                }
                                            }
                                            // The walk runs when the internal test failed or
                                            // IsInternalFix is false. With null, or with true and
                                            // every sender inside the domain, nothing is walked
                                            // and is1to1Con stays false. The conversation's rows
                                            // are then removed below.
                                            if (isInternalFailed || (IsInternalFixtmp == false && IsInternalFixtmp != null))
                                            {
                                                foreach (ConversationNode node in response.Conversation.ConversationNodes.Reverse())
                                                {
                                                    try
                                                    {
                                                        EmailMessage emailMsg = node.Items.FirstOrDefault() as EmailMessage;
                                                        string strReplayAction = string.Empty;
                                                        strReplyTimePrev = emailMsg.DateTimeReceived;
                                                        strLastItemID = emailMsg.Id.UniqueId;
                                                        if (!isFirst)
                                                        {
                                                            conArrval = emailMsg.DateTimeReceived;
                                                            isFirst = true;
                                                        }

                                                        // The range test uses conArrval, the first node's
                                                        // time, not this message's time. A conversation is
                                                        // therefore in or out of range as a whole. In both
                                                        // 'on or …' modes every node passes.
                                                        if (conArrval >= sDT && conArrval <= eDT || (lstProperty[0].FieldValue.ToLower() == "on or after" || lstProperty[0].FieldValue.ToLower() == "on or before"))
                                                        {
                                                            // Non-delivery reports are not counted and lower
                                                            // iHistoryCount instead. They never open or close a
                                                            // wait.
                                                            if (emailMsg.ItemClass != "REPORT.IPM.Note.NDR")
                                                            {
                                                                iHistoryMailCount += 1;
                                                                try
                                                                {
                                                                    // The extended property is fetched with a separate
                                                                    // Bind for each counted message. The switch maps
                                                                    // three values to REPLYTOSENDER, REPLYTOALL and
                                                                    // FORWARD, and any other value leaves the action
                                                                    // empty. A missing property makes the index read
                                                                    // throw, and that, like a failed Bind, gives
                                                                    // NOREPLY.
                                                                    ExtendedPropertyDefinition PR_PROPOSED_REPLY = new ExtendedPropertyDefinition(0x1081, MapiPropertyType.Integer);
                                                                    PropertySet psPropertySetS = new PropertySet(PR_PROPOSED_REPLY);
                                                                    EmailMessage emReply = EmailMessage.Bind(service, emailMsg.Id, psPropertySetS);
                                                                    switch (Convert.ToInt32(emReply.ExtendedProperties[0].Value))
                                                                    {
                                                                        case 0x66:
                                                                            strReplayAction = "REPLYTOSENDER";
                                                                            break;
                                                                        case 0x67:
                                                                            strReplayAction = "REPLYTOALL";
                                                                            break;
                                                                        case 0x68:
                                                                            strReplayAction = "FORWARD";
                                                                            break;
                                                                    }
                                                                }
                                                                catch (Exception)
                                                                {
                                                                    strReplayAction = "NOREPLY";
                                                                }
                                                                // A message not sent from the selected mailbox
                                                                // counts as incoming; both addresses are trimmed and
                                                                // lower-cased. The tests run in order: first an
                                                                // incoming message, then a mailbox reply while a
                                                                // wait is open, then a mailbox message with no wait
                                                                // open.
                                                                if (emailMsg.From.Address.ToLower().Trim() != strMailbox.ToLower().Trim())
                                                                {
                                                                    // An incoming message that arrives while a wait is
                                                                    // already open, or that is the last counted message,
                                                                    // is recorded as unanswered. Otherwise it opens a
                                                                    // new wait. dtFirstDate is not moved here, so a wait
                                                                    // keeps running from its first incoming message
                                                                    // through any further ones.
                                                                    if (dtFirstDate != DateTime.MinValue || iHistoryCount == iHistoryMailCount)
                                                                    {
                                                                        if (emailMsg.From.Address != impersonationId || (string.IsNullOrEmpty(impersonationId)))
                                                                        {
                                                                            // Before the last message, the row describes the
                                                                            // previous incoming message, not this one, and its
                                                                            // response is Nil. It is kept only if that message's
                                                                            // action was NOREPLY, or if both it and this one are
                                                                            // REPLYTOSENDER. Any other combination drops it.
                                                                            if (iHistoryCount != iHistoryMailCount)
                                                                            {
                                                                                DataRow drPrevResponse = dtConversationEnu.NewRow();
                                                                                drPrevResponse.SetField<string>("ConID", conVal.Id.UniqueId);
                                                                                drPrevResponse.SetField<string>("SubConID", strSubConID);
                                                                                drPrevResponse.SetField<string>("Subject", conVal.Topic);
                                                                                drPrevResponse.SetField<string>("Sender", strReplyMsgID);
                                                                                drPrevResponse.SetField<DateTime>("ArrivedOn", ConversationFirstArrived);
                                                                                drPrevResponse.SetField<string>("ResponseTime", "Nil");
                                                                                drPrevResponse.SetField<string>("ItemID", strReplyItemIDPrev);
                                                                                if (strReplyActionKey == "NOREPLY" || (strReplyActionKey == "REPLYTOSENDER" && strReplayAction == "REPLYTOSENDER"))
                                                                                {
                                                                                    dtConversationEnu.Rows.Add(drPrevResponse);
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                // The last counted incoming message always gets a
                                                                                // Nil row, because nothing after it can answer it.
                                                                                // It also becomes the First Arrived item if the
                                                                                // conversation has none yet.
                                                                                DataRow drLastResponse = dtConversationEnu.NewRow();
                                                                                drLastResponse.SetField<string>("ConID", conVal.Id.UniqueId);
                                                                                drLastResponse.SetField<string>("SubConID", strSubConID);
                                                                                drLastResponse.SetField<string>("Subject", conVal.Topic);
                                                                                drLastResponse.SetField<string>("Sender", emailMsg.From.Address);
                                                                                drLastResponse.SetField<DateTime>("ArrivedOn", emailMsg.DateTimeReceived);
                                                                                drLastResponse.SetField<string>("ResponseTime", "Nil");
                                                                                drLastResponse.SetField<string>("ItemID", emailMsg.Id.UniqueId);
                                                                                dtConversationEnu.Rows.Add(drLastResponse);

                                                                                if (!dtConversationItemId.AsEnumerable()
                                                                                    .Where(n => n.Field<string>("ConID") == conVal.Id.UniqueId)
                                                                                    .Any(n => n.Field<string>("ItemName") == "First Arrived"))
                                                                                {
                                                                                    DataRow drItemFirst = dtConversationItemId.NewRow();
                                                                                    drItemFirst.SetField<string>("ConId", conVal.Id.UniqueId);
                                                                                    drItemFirst.SetField<string>("SubConID", strSubConID);
                                                                                    drItemFirst.SetField<string>("ItemName", "First Arrived");
                                                                                    drItemFirst.SetField<string>("ItemID", emailMsg.Id.UniqueId.ToString());
                                                                                    drItemFirst.SetField<string>("ItemSubject", conVal.Topic);
                                                                                    drItemFirst.SetField<DateTime>("ItemArrival", emailMsg.DateTimeReceived);
                                                                                    dtConversationItemId.Rows.Add(drItemFirst);
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        // No wait is open and more messages follow. This
                                                                        // message starts the wait that the next mailbox
                                                                        // message will close, gets a SentIN row, and may
                                                                        // become First Arrived.
                                                                        dtFirstDate = emailMsg.DateTimeReceived;

                                                                        DataRow drSentIn = dtConversationEnu.NewRow();
                                                                        drSentIn.SetField<string>("ConID", conVal.Id.UniqueId);
                                                                        drSentIn.SetField<string>("SubConID", strSubConID);
                                                                        drSentIn.SetField<string>("Subject", conVal.Topic);
                                                                        drSentIn.SetField<string>("Sender", emailMsg.From.Address);
                                                                        drSentIn.SetField<DateTime>("ArrivedOn", emailMsg.DateTimeReceived);
                                                                        drSentIn.SetField<string>("ResponseTime", "SentIN");
                                                                        drSentIn.SetField<string>("ItemID", emailMsg.Id.UniqueId);
                                                                        dtConversationEnu.Rows.Add(drSentIn);

                                                                        if (!dtConversationItemId.AsEnumerable()
                                                                            .Where(n => n.Field<string>("ConID") == conVal.Id.UniqueId)
                                                                            .Any(n => n.Field<string>("ItemName") == "First Arrived"))
                                                                        {
                                                                            DataRow drItemSentIn = dtConversationItemId.NewRow();
                                                                            drItemSentIn.SetField<string>("ConId", conVal.Id.UniqueId);
                                                                            drItemSentIn.SetField<string>("SubConID", strSubConID);
                                                                            drItemSentIn.SetField<string>("ItemName", "First Arrived");
                                                                            drItemSentIn.SetField<string>("ItemID", emailMsg.Id.UniqueId.ToString());
                                                                            drItemSentIn.SetField<string>("ItemSubject", conVal.Topic);
                                                                            drItemSentIn.SetField<DateTime>("ItemArrival", emailMsg.DateTimeReceived);
                                                                            dtConversationItemId.Rows.Add(drItemSentIn);
                                                                        }
                                                                    }

                                                                    // Whichever branch ran above, this incoming message
                                                                    // becomes the previous one for the next Nil check.
                                                                    // is1to1Con records that the conversation had at
                                                                    // least one incoming message, which is what enables
                                                                    // its summary.
                                                                    strReplyMsgID = emailMsg.From.Address;
                                                                    strReplyActionKey = strReplayAction;
                                                                    ConversationFirstArrived = emailMsg.DateTimeReceived;
                                                                    strReplyItemIDPrev = emailMsg.Id.UniqueId;
                                                                    is1to1Con = true;
                                                                }
                                                                else if (dtFirstDate != DateTime.MinValue)
                                                                {
                                                                    // A mailbox message while a wait is open is the
                                                                    // reply. Setting dtLastDate completes the pair,
                                                                    // which the block below handles on this same
                                                                    // message.
                                                                    dtLastDate = emailMsg.DateTimeReceived;
                                                                }
                                                                else if (emailMsg.From.Address != impersonationId || (string.IsNullOrEmpty(impersonationId)))
                                                                {
                                                                    DataRow drSentOut = dtConversationEnu.NewRow();
                                                                    drSentOut.SetField<string>("ConID", conVal.Id.UniqueId);
                                                                    drSentOut.SetField<string>("SubConID", strSubConID);
                                                                    drSentOut.SetField<string>("Subject", conVal.Topic);
                                                                    drSentOut.SetField<string>("Sender", emailMsg.From.Address);
                                                                    drSentOut.SetField<DateTime>("ArrivedOn", emailMsg.DateTimeReceived);
                                                                    drSentOut.SetField<string>("ResponseTime", "SentOut");
                                                                    drSentOut.SetField<string>("ItemID", emailMsg.Id.UniqueId);
                                                                    dtConversationEnu.Rows.Add(drSentOut);

                                                                    if (!dtConversationItemId.AsEnumerable()
                                                                        .Where(n => n.Field<string>("ConID") == conVal.Id.UniqueId)
                                                                        .Any(n => n.Field<string>("ItemName") == "First Arrived"))
                                                                    {
                                                                        DataRow drItemSentOut = dtConversationItemId.NewRow();
                                                                        drItemSentOut.SetField<string>("ConId", conVal.Id.UniqueId);
                                                                        drItemSentOut.SetField<string>("SubConID", strSubConID);
                                                                        drItemSentOut.SetField<string>("ItemName", "First Arrived");
                                                                        drItemSentOut.SetField<string>("ItemID", emailMsg.Id.UniqueId.ToString());
                                                                        drItemSentOut.SetField<string>("ItemSubject", conVal.Topic);
                                                                        drItemSentOut.SetField<DateTime>("ItemArrival", emailMsg.DateTimeReceived);
                                                                        dtConversationItemId.Rows.Add(drItemSentOut);
                                                                    }
                                                                }
                                                                // Both dates are set only after a reply, so this
                                                                // block runs once per completed pair. The reply time
                                                                // is dtLastDate minus dtFirstDate after the
                                                                // working-time adjustment. Example without holidays:
                                                                // a wait from 10:00 with a reply at 12:30 gives 150
                                                                // minutes, which adds to the sum and is checked
                                                                // against the longest and shortest.
                                                                if (dtFirstDate != DateTime.MinValue && dtLastDate != DateTime.MinValue)
                                                                {
                                                                    // Working-time adjustment. Only the first Holiday
                                                                    // entry is used. WorkHours[0] is the start of the
                                                                    // day and WorkHours[1] the end. The three tests run
                                                                    // in order and the first one that matches wins.
                                                                    // Times of day are compared as whole values of
                                                                    // hours and minutes.
                                                                    if (lstIgnoreDays.Count != 0)
                                                                    {
                                                                        // Any failure in the adjustment is logged, and
                                                                        // dtFirstDate keeps its value from before, so the
                                                                        // pair is still measured.
                                                                        try
                                                                        {
                                                                            DateTime Days = DateTime.MinValue;
                                                                            if (lstIgnoreDays[0].WorkHours != null)
                                                                            {
                                                                                TimeSpan ts = dtFirstDate.TimeOfDay;
                                                                                TimeSpan WorkStart = new TimeSpan(lstIgnoreDays[0].WorkHours[0].Hours, lstIgnoreDays[0].WorkHours[0].Minutes, 0);
                                                                                TimeSpan WorkEnd = new TimeSpan(lstIgnoreDays[0].WorkHours[1].Hours, lstIgnoreDays[0].WorkHours[1].Minutes, 0);
                                                                                // Worked example, with work hours 09:30–18:00 and an
                                                                                // arrival at 07:10. This first test fails (07:10 is
                                                                                // before 09:30). The second test fails (07:10 is not
                                                                                // after 18:00). The third test holds (07:10 is
                                                                                // before 09:30), so the start becomes
                                                                                // 09:30 the same day.
                                                                                if (ts >= WorkStart && ts <= WorkEnd)
                                                                                {
                                                                                    Days = dtFirstDate;
                                                                                }
                                                                                else if (ts > WorkEnd)
                                                                                {
                                                                                    // After the end of the working day, counting starts
                                                                                    // at WorkStart on the next day. Example: with hours
                                                                                    // of 09:30–18:00, an arrival at 19:45 starts
                                                                                    // counting at 09:30 the following day.
                                                                                    Days = dtFirstDate.Date.AddDays(1) + WorkStart;
                                                                                }
                                                                                else if (ts < WorkStart)
                                                                                {
                                                                                    Days = dtFirstDate.Date + WorkStart;
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                // Without work hours the arrival time itself is
                                                                                // passed on.
                                                                                Days = dtFirstDate;
                                                                            }
                                                                            // AdvanceToWorkingDay receives the first entry's
                                                                            // DatesPack and either its WeekOff days or an empty
                                                                            // list. Its result replaces dtFirstDate for this
                                                                            // pair.
                                                                            if (lstIgnoreDays[0].WeekOff != null)
                                                                            {
                                                                                dtFirstDate = AdvanceToWorkingDay(Days, lstIgnoreDays[0].DatesPack, lstIgnoreDays[0].WeekOff);
                                                                            }
                                                                            else
                                                                            {
                                                                                List<DayOfWeek> dayOfWeeks = new List<DayOfWeek>();
                                                                                dtFirstDate = AdvanceToWorkingDay(Days, lstIgnoreDays[0].DatesPack, dayOfWeeks);
                                                                            }
                                                                        }
                                                                        catch (Exception ex)
                                                                        {
                                                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateConversation - TimeSpan", ex.Message);
                                                                        }
                                                                    }
                                                                    // The First Sent item is written once per
                                                                    // conversation, for the reply that closes the first
                                                                    // measured wait.
                                                                    if (!dtConversationItemId.AsEnumerable()
                                                                        .Where(n => n.Field<string>("ConID") == conVal.Id.UniqueId)
                                                                        .Any(n => n.Field<string>("ItemName") == "First Sent"))
                                                                    {
                                                                        DataRow drItemFirstSent = dtConversationItemId.NewRow();
                                                                        drItemFirstSent.SetField<string>("ConId", conVal.Id.UniqueId);
                                                                        drItemFirstSent.SetField<string>("SubConID", strSubConID);
                                                                        drItemFirstSent.SetField<string>("ItemName", "First Sent");
                                                                        drItemFirstSent.SetField<string>("ItemID", emailMsg.Id.ToString());
                                                                        drItemFirstSent.SetField<string>("ItemSubject", conVal.Topic);
                                                                        drItemFirstSent.SetField<DateTime>("ItemArrival", emailMsg.DateTimeReceived);
                                                                        dtConversationItemId.Rows.Add(drItemFirstSent);
                                                                    }
                                                                    // ArrivalDate keeps the adjusted wait start with a
                                                                    // four-digit year. The other stamps use a two-digit
                                                                    // year.
                                                                    string strTemp = dtFirstDate.ToString("dd-MMM-yyyy HH:mm:ss");
                                                                    // ConversationCrispestPeriod is 0 until the first
                                                                    // pair, so the first pair sets the shortest reply,
                                                                    // and later pairs replace it only when they are
                                                                    // shorter. strInnerMailDate keeps the id of the
                                                                    // reply that set it, which is later used for Short
                                                                    // Response.
                                                                    if (ConversationCrispestPeriod == 0)
                                                                    {
                                                                        ConversationCrispestPeriod = (dtLastDate - dtFirstDate).TotalMinutes;
                                                                        StrConversationCrispestStartTime = dtFirstDate.ToString("dd-MMM-yy HH:mm:ss");
                                                                        StrConversationCrispestResponseTime = dtLastDate.ToString("dd-MMM-yy HH:mm:ss");
                                                                        strInnerMailDate = emailMsg.Id.UniqueId.ToString();
                                                                    }
                                                                    else
                                                                    {
                                                                        if ((dtLastDate - dtFirstDate).TotalMinutes < ConversationCrispestPeriod)
                                                                        {
                                                                            ConversationCrispestPeriod = (dtLastDate - dtFirstDate).TotalMinutes;
                                                                            StrConversationCrispestStartTime = dtFirstDate.ToString("dd-MMM-yy HH:mm:ss");
                                                                            StrConversationCrispestResponseTime = dtLastDate.ToString("dd-MMM-yy HH:mm:ss");
                                                                            strInnerMailDate = emailMsg.Id.UniqueId.ToString();
                                                                        }
                                                                    }
                                                                    // FirstResponse ends as the earliest reply time and
                                                                    // LastResponse as the latest. Each comparison parses
                                                                    // the stored dd-MMM-yy text back with
                                                                    // Convert.ToDateTime in the current culture, so
                                                                    // seconds are compared but the year is only two
                                                                    // digits.
                                                                    if (!string.IsNullOrEmpty(conRecord.FirstResponse))
                                                                    {
                                                                        if (Convert.ToDateTime(conRecord.FirstResponse) > dtLastDate)
                                                                        {
                                                                            conRecord.FirstResponse = dtLastDate.ToString("dd-MMM-yy HH:mm:ss");
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        conRecord.FirstResponse = dtLastDate.ToString("dd-MMM-yy HH:mm:ss");
                                                                    }
                                                                    // SpanArrival becomes the earlier of two times. One
                                                                    // is the first ArrivedOn among this conversation's
                                                                    // response rows, in table order. The other is the
                                                                    // arrival of the First Arrived item. It is the
                                                                    // starting point of the conversation's life span
                                                                    // below.
                                                                    conRecord.ArrivalDate = strTemp;
                                                                    conRecord.SpanArrival = dtConversationEnu.AsEnumerable()
                                                                        .Where(n => n.Field<string>("ConID") == conVal.Id.UniqueId)
                                                                        .Select(n => n.Field<DateTime>("ArrivedOn").ToString("dd-MMM-yy HH:mm:ss"))
                                                                        .ToList().FirstOrDefault();
                                                                    string tStr = dtConversationItemId.AsEnumerable()
                                                                        .Where(n => n.Field<string>("ConID") == conVal.Id.UniqueId)
                                                                        .Where(n => n.Field<string>("ItemName") == "First Arrived")
                                                                        .Select(n => n.Field<DateTime>("ItemArrival").ToString("dd-MMM-yy HH:mm:ss"))
                                                                        .ToList().FirstOrDefault();
                                                                    if (DateTime.Compare(Convert.ToDateTime(tStr), Convert.ToDateTime(conRecord.SpanArrival)) < 0 || conRecord.SpanArrival == null)
                                                                    {
                                                                        conRecord.SpanArrival = tStr;
                                                                    }
                                                                    // The longest reply starts at 0, so only a pair
                                                                    // longer than 0 minutes sets it. strInnerMail keeps
                                                                    // that reply's item id for the Long Response row.
                                                                    ConversationPeriod += (dtLastDate - dtFirstDate).TotalMinutes;
                                                                    if ((dtLastDate - dtFirstDate).TotalMinutes > ConversationOldestPeriod)
                                                                    {
                                                                        ConversationOldestPeriod = (dtLastDate - dtFirstDate).TotalMinutes;
                                                                        StrConversationOldestStartTime = dtFirstDate.ToString("dd-MMM-yy HH:mm:ss");
                                                                        StrConversationOldestResponseTime = dtLastDate.ToString("dd-MMM-yy HH:mm:ss");
                                                                        strInnerMail = emailMsg.Id.UniqueId.ToString();
                                                                    }

                                                                    if (!string.IsNullOrEmpty(conRecord.LastResponse))
                                                                    {
                                                                        if (Convert.ToDateTime(conRecord.LastResponse) < dtLastDate)
                                                                        {
                                                                            conRecord.LastResponse = dtLastDate.ToString("dd-MMM-yy HH:mm:ss");
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        conRecord.LastResponse = dtLastDate.ToString("dd-MMM-yy HH:mm:ss");
                                                                    }

                                                                    // The measured row is keyed to the reply message:
                                                                    // its sender, arrival and item id are those of the
                                                                    // mailbox's reply. ResponseTime holds the adjusted
                                                                    // wait.
                                                                    DataRow drConvRecord = dtConversationEnu.NewRow();
                                                                    drConvRecord.SetField<string>("ConID", conVal.Id.UniqueId);
                                                                    drConvRecord.SetField<string>("SubConID", strSubConID);
                                                                    drConvRecord.SetField<string>("Subject", conVal.Topic);
                                                                    drConvRecord.SetField<string>("Sender", emailMsg.From.Address);
                                                                    drConvRecord.SetField<DateTime>("ArrivedOn", emailMsg.DateTimeReceived);
                                                                    drConvRecord.SetField<string>("ItemID", emailMsg.Id.UniqueId);
                                                                    TimeSpan dt = dtLastDate - dtFirstDate;
                                                                    TimeSpan time = TimeSpan.FromMinutes(dt.TotalMinutes);
                                                                    // Example: 14,581 minutes is 10 days, 3 hours and 1
                                                                    // minute, so Days is 10. That gives 10/7 = 1 week,
                                                                    // 10%7 = 3 days, 3 hrs and 1 min, joined as "1 week,
                                                                    // 3 days, 3 hrs, 1 min, ". Seconds are not shown,
                                                                    // and plurals add an "s" except for 1.
                                                                    if (time.TotalMinutes >= 1)
                                                                    {
                                                                        var strRespTime = string.Format("{0}{1}{2}{3}",
                                                                            time.Days / 7 > 0 ? string.Format("{0:0} week{1}, ", time.Days / 7, time.Days / 7 == 1 ? string.Empty : "s") : string.Empty,
                                                                            time.Days % 7 > 0 ? string.Format("{0:0} day{1}, ", time.Days % 7, time.Days % 7 == 1 ? string.Empty : "s") : string.Empty,
                                                                            time.Hours > 0 ? string.Format("{0:0} hr{1}, ", time.Hours, time.Hours == 1 ? string.Empty : "s") : string.Empty,
                                                                            time.Minutes > 0 ? string.Format("{0:0} min{1}, ", time.Minutes, time.Minutes == 1 ? string.Empty : "s") : string.Empty);
                                                                        // Every part present ends in ", ", so the last two
                                                                        // characters are cut. At least one part is present
                                                                        // whenever the total is one minute or more, because
                                                                        // the week, day, hour and minute parts cannot then
                                                                        // all be zero.
                                                                        strRespTime = strRespTime.Substring(0, strRespTime.Length - 2);
                                                                        drConvRecord.SetField<string>("ResponseTime", strRespTime);
                                                                    }
                                                                    else
                                                                    {
                                                                        // Under one minute, the raw TotalMinutes number is
                                                                        // written in the current culture's number format;
                                                                        // for example, 30 seconds gives 0.5.
                                                                        drConvRecord.SetField<string>("ResponseTime", time.TotalMinutes.ToString());
                                                                    }
                                                                    dtConversationEnu.Rows.Add(drConvRecord);

                                                                    // Clearing both dates closes the pair, so the next
                                                                    // incoming message opens a fresh wait.
                                                                    dtFirstDate = DateTime.MinValue;
                                                                    dtLastDate = DateTime.MinValue;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                iHistoryCount--;
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateConversation - I", ex.Message);
                                                    }
                                                }
                                            }

                                            // Last Arrived is added once per conversation from the
                                            // final node walked, whether or not that node was
                                            // counted or in range. strLastItemID stays empty when
                                            // no node was read, and then no row is added.
                                            if (!dtConversationItemId.AsEnumerable()
                                                .Where(n => n.Field<string>("ConID") == conVal.Id.UniqueId)
                                                .Any(n => n.Field<string>("ItemName") == "Last Arrived") && !string.IsNullOrEmpty(strLastItemID))
                                            {
                                                DataRow drItemLast = dtConversationItemId.NewRow();
                                                drItemLast.SetField<string>("ConId", conVal.Id.UniqueId);
                                                drItemLast.SetField<string>("SubConID", strSubConID);
                                                drItemLast.SetField<string>("ItemName", "Last Arrived");
                                                drItemLast.SetField<string>("ItemID", strLastItemID);
                                                drItemLast.SetField<string>("ItemSubject", conVal.Topic);
                                                drItemLast.SetField<DateTime>("ItemArrival", strReplyTimePrev);
                                                dtConversationItemId.Rows.Add(drItemLast);
                                            }

                                            // The summary is built only when at least one incoming
                                            // message was seen. The three minute totals use the
                                            // same week, day, hour and minute wording as the
                                            // response rows.
                                            if (is1to1Con)
                                            {
                                                try
                                                {
                                                    TimeSpan timebetween = TimeSpan.FromMinutes(ConversationPeriod);
                                                    TimeSpan timebetweenOldest = TimeSpan.FromMinutes(ConversationOldestPeriod);
                                                    TimeSpan timebetweenCrispest = TimeSpan.FromMinutes(ConversationCrispestPeriod);

                                                    if (ConversationPeriod >= 1)
                                                    {
                                                        var strConversationPeriod = string.Format("{0}{1}{2}{3}",
                                                            timebetween.Days / 7 > 0 ? string.Format("{0:0} week{1}, ", timebetween.Days / 7, timebetween.Days / 7 == 1 ? string.Empty : "s") : string.Empty,
                                                            timebetween.Days % 7 > 0 ? string.Format("{0:0} day{1}, ", timebetween.Days % 7, timebetween.Days % 7 == 1 ? string.Empty : "s") : string.Empty,
                                                            timebetween.Hours > 0 ? string.Format("{0:0} hr{1}, ", timebetween.Hours, timebetween.Hours == 1 ? string.Empty : "s") : string.Empty,
                                                            timebetween.Minutes > 0 ? string.Format("{0:0} min{1}, ", timebetween.Minutes, timebetween.Minutes == 1 ? string.Empty : "s") : string.Empty);
                                                        strConversationPeriod = strConversationPeriod.Substring(0, strConversationPeriod.Length - 2);
                                                        conRecord.TotalResponseTime = strConversationPeriod;
                                                    }
                                                    else
                                                    {
                                                        // Below one minute the raw number is kept. When no
                                                        // pair was completed, all three periods stay 0 and
                                                        // are written as "0".
                                                        conRecord.TotalResponseTime = ConversationPeriod.ToString();
                                                    }

                                                    if (ConversationCrispestPeriod >= 1)
                                                    {
                                                        var strLeastPeriod = string.Format("{0}{1}{2}{3}",
                                                            timebetweenCrispest.Days / 7 > 0 ? string.Format("{0:0} week{1}, ", timebetweenCrispest.Days / 7, timebetweenCrispest.Days / 7 == 1 ? string.Empty : "s") : string.Empty,
                                                            timebetweenCrispest.Days % 7 > 0 ? string.Format("{0:0} day{1}, ", timebetweenCrispest.Days % 7, timebetweenCrispest.Days % 7 == 1 ? string.Empty : "s") : string.Empty,
                                                            timebetweenCrispest.Hours > 0 ? string.Format("{0:0} hr{1}, ", timebetweenCrispest.Hours, timebetweenCrispest.Hours == 1 ? string.Empty : "s") : string.Empty,
                                                            timebetweenCrispest.Minutes > 0 ? string.Format("{0:0} min{1}, ", timebetweenCrispest.Minutes, timebetweenCrispest.Minutes == 1 ? string.Empty : "s") : string.Empty);
                                                        strLeastPeriod = strLeastPeriod.Substring(0, strLeastPeriod.Length - 2);
                                                        conRecord.LeastReponseTime = strLeastPeriod;
                                                    }
                                                    else
                                                    {
                                                        conRecord.LeastReponseTime = ConversationCrispestPeriod.ToString();
                                                    }

                                                    if (ConversationOldestPeriod >= 1)
                                                    {
                                                        var strOldestPeriod = string.Format("{0}{1}{2}{3}",
                                                            timebetweenOldest.Days / 7 > 0 ? string.Format("{0:0} week{1}, ", timebetweenOldest.Days / 7, timebetweenOldest.Days / 7 == 1 ? string.Empty : "s") : string.Empty,
                                                            timebetweenOldest.Days % 7 > 0 ? string.Format("{0:0} day{1}, ", timebetweenOldest.Days % 7, timebetweenOldest.Days % 7 == 1 ? string.Empty : "s") : string.Empty,
                                                            timebetweenOldest.Hours > 0 ? string.Format("{0:0} hr{1}, ", timebetweenOldest.Hours, timebetweenOldest.Hours == 1 ? string.Empty : "s") : string.Empty,
                                                            timebetweenOldest.Minutes > 0 ? string.Format("{0:0} min{1}, ", timebetweenOldest.Minutes, timebetweenOldest.Minutes == 1 ? string.Empty : "s") : string.Empty);
                                                        strOldestPeriod = strOldestPeriod.Substring(0, strOldestPeriod.Length - 2);
                                                        conRecord.TopmostReponseTime = strOldestPeriod;
                                                    }
                                                    else
                                                    {
                                                        conRecord.TopmostReponseTime = ConversationOldestPeriod.ToString();
                                                    }

                                                    // The period texts show the arrival and reply stamps
                                                    // of the longest and shortest replies. They are
                                                    // empty when no pair was completed.
                                                    if (!string.IsNullOrEmpty(StrConversationOldestStartTime) && !string.IsNullOrEmpty(StrConversationOldestResponseTime))
                                                    {
                                                        conRecord.PeriodOfTopMost = "( Arrived: " + StrConversationOldestStartTime + "  Replied: " + StrConversationOldestResponseTime + " )";
                                                    }
                                                    else
                                                    {
                                                        conRecord.PeriodOfTopMost = "";
                                                    }

                                                    if (!string.IsNullOrEmpty(StrConversationCrispestStartTime) && !string.IsNullOrEmpty(StrConversationCrispestResponseTime))
                                                    {
                                                        conRecord.PeriodOfLeastResponse = "( Arrived: " + StrConversationCrispestStartTime + "  Replied: " + StrConversationCrispestResponseTime + " )";
                                                    }
                                                    else
                                                    {
                                                        conRecord.PeriodOfLeastResponse = "";
                                                    }

                                                    // l_Con is the ArrivedOn of the last response row
                                                    // for this conversation, in table order, not by
                                                    // time. The life span runs from SpanArrival to it.
                                                    // Both times are parsed back from dd-MMM-yy text.
                                                    var l_Con = dtConversationEnu.AsEnumerable()
                                                        .Where(n => n.Field<string>("ConID").Contains(conVal.Id.UniqueId))
                                                        .Select(n => n.Field<DateTime>("ArrivedOn").ToString("dd-MMM-yy HH:mm:ss")).ToList().LastOrDefault();

                                                    string lifeStr = string.Empty;
                                                    if (conRecord.SpanArrival != null)
                                                    {
                                                        // Example: SpanArrival at 08:00 and a last row two
                                                        // days later at 10:15 give 3,015 minutes. Days is 2,
                                                        // which is under one week, so the text is "2 days, 2
                                                        // hrs, 15 mins".
                                                        var conLife = (Convert.ToDateTime(l_Con) - Convert.ToDateTime(conRecord.SpanArrival));
                                                        if (conLife.TotalMinutes >= 1)
                                                        {
                                                            lifeStr = string.Format("{0}{1}{2}{3}",
                                                                conLife.Days / 7 > 0 ? string.Format("{0:0} week{1}, ", conLife.Days / 7, conLife.Days / 7 == 1 ? string.Empty : "s") : string.Empty,
                                                                conLife.Days % 7 > 0 ? string.Format("{0:0} day{1}, ", conLife.Days % 7, conLife.Days % 7 == 1 ? string.Empty : "s") : string.Empty,
                                                                conLife.Hours > 0 ? string.Format("{0:0} hr{1}, ", conLife.Hours, conLife.Hours == 1 ? string.Empty : "s") : string.Empty,
                                                                conLife.Minutes > 0 ? string.Format("{0:0} min{1}, ", conLife.Minutes, conLife.Minutes == 1 ? string.Empty : "s") : string.Empty);

                                                            lifeStr = lifeStr.Substring(0, lifeStr.Length - 2);
                                                        }
                                                        else
                                                        {
                                                            lifeStr = conLife.TotalMinutes.ToString();
                                                        }
                                                    }

                                                    DataRow drConvInfo = dtConversationTemp.NewRow();
                                                    drConvInfo.SetField<string>("ConID", conVal.Id.UniqueId);
                                                    drConvInfo.SetField<string>("SubConID", strSubConID);
                                                    drConvInfo.SetField<string>("FirstResponse", conRecord.FirstResponse);
                                                    drConvInfo.SetField<string>("LastResponse", conRecord.LastResponse);
                                                    drConvInfo.SetField<string>("PeriodOfTopMost", conRecord.PeriodOfTopMost);
                                                    drConvInfo.SetField<string>("TopmostResponseTime", conRecord.TopmostReponseTime);
                                                    drConvInfo.SetField<string>("PeriodOfLeastResponse", conRecord.PeriodOfLeastResponse);
                                                    drConvInfo.SetField<string>("LeastResponseTime", conRecord.LeastReponseTime);
                                                    drConvInfo.SetField<string>("LifeOfConversation", lifeStr);
                                                    DateTime LResponse = Convert.ToDateTime(conRecord.LastResponse);
                                                    // The keep test depends on the filter mode, which is
                                                    // chosen here by looking for " or " in the raw
                                                    // FieldValue. Range mode keeps the conversation when
                                                    // its first arrival lies in the range. "after" keeps
                                                    // it when the latest reply is at or after FieldDate,
                                                    // and "before" when it is at or before. Here
                                                    // FieldDate is parsed whole.
                                                    if (!lstProperty[0].FieldValue.Contains(" or "))
                                                    {
                                                        isConExist = conArrval >= sDT && Convert.ToDateTime(conArrval) <= eDT;
                                                    }
                                                    else
                                                    {
                                                        if (lstProperty[0].FieldValue.Contains(" after"))
                                                        {
                                                            isConExist = LResponse >= Convert.ToDateTime(lstProperty[0].FieldDate.Trim());
                                                        }
                                                        else if (lstProperty[0].FieldValue.Contains(" before"))
                                                        {
                                                            isConExist = LResponse <= Convert.ToDateTime(lstProperty[0].FieldDate.Trim());
                                                        }
                                                    }
                                                    if (isConExist)
                                                    {
                                                        // The summary row is added only if some row of this
                                                        // conversation in the response table has the selected
                                                        // mailbox as its sender, compared without regard to
                                                        // case.
                                                        if (dtConversationEnu.AsEnumerable().Any(n => n.Field<string>("ConID") == conVal.Id.UniqueId && string.Equals((n.Field<string>("Sender") ?? string.Empty).Trim(), strMailbox.Trim(), StringComparison.OrdinalIgnoreCase)))
                                                        {
                                                            dtConversationTemp.Rows.Add(drConvInfo);
                                                        }
                                                    }

                                                    // Long and Short Response rows are added together
                                                    // whenever a longest reply exists. Their ItemArrival
                                                    // is set from the stored reply stamp text, and their
                                                    // ItemID from the replies that set the longest and
                                                    // shortest times.
                                                    if (!string.IsNullOrEmpty(StrConversationOldestResponseTime))
                                                    {
                                                        DataRow drItemLongResp = dtConversationItemId.NewRow();
                                                        drItemLongResp.SetField<string>("ConID", conVal.Id.UniqueId);
                                                        drItemLongResp.SetField<string>("SubConID", strSubConID);
                                                        drItemLongResp.SetField<string>("ItemName", "Long Response");
                                                        drItemLongResp.SetField<string>("ItemID", strInnerMail);
                                                        drItemLongResp.SetField<string>("ItemSubject", conVal.Topic);
                                                        drItemLongResp.SetField<string>("ItemArrival", StrConversationOldestResponseTime);
                                                        dtConversationItemId.Rows.Add(drItemLongResp);

                                                        DataRow drItemShortResp = dtConversationItemId.NewRow();
                                                        drItemShortResp.SetField<string>("ConID", conVal.Id.UniqueId);
                                                        drItemShortResp.SetField<string>("SubConID", strSubConID);
                                                        drItemShortResp.SetField<string>("ItemName", "Short Response");
                                                        drItemShortResp.SetField<string>("ItemID", strInnerMailDate);
                                                        drItemShortResp.SetField<string>("ItemSubject", conVal.Topic);
                                                        drItemShortResp.SetField<string>("ItemArrival", StrConversationCrispestResponseTime);
                                                        dtConversationItemId.Rows.Add(drItemShortResp);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateConversation - Gone", ex.Message);
                                                }
                                            }

                                            // A conversation that is not kept loses its response
                                            // and item rows. Rows added during this run are
                                            // removed from the table outright by Delete, so they
                                            // do not count toward the user's row total. Kept
                                            // conversations are remembered for the rest of the
                                            // run.
                                            if (!isConExist)
                                            {
                                                dtConversationEnu.AsEnumerable().Where(n => n.Field<string>("ConID").Contains(conVal.Id.UniqueId)).ToList().ForEach(row => row.Delete());
                                                dtConversationItemId.AsEnumerable().Where(n => n.Field<string>("ConID").Contains(conVal.Id.UniqueId)).ToList().ForEach(row1 => row1.Delete());
                                            }
                                            else
                                            {
                                                lstRecConversation.Add(conVal.Id.UniqueId);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateConversation - II ", ex.Message);
                                        }
                                    }
                                }
                                else
                                {
                                    // Conversations not measured above are only listed. A
                                    // conversation qualifies when its last delivery lies in range,
                                    // or always in the 'on or …' modes, and when its recipients
                                    // include the selected object or the mailbox text.
                                    string strSubConID = null;
                                    int s1 = conVal.Id.UniqueId.Length - 23;
                                    strSubConID = conVal.Id.UniqueId.Substring(s1).Trim();
                                    if ((conVal.LastDeliveryTime >= sDT && conVal.LastDeliveryTime <= eDT) || (lstProperty[0].FieldValue.ToLower() == "on or after" || lstProperty[0].FieldValue.ToLower() == "on or before"))
                                    {
                                        if (conVal.UniqueRecipients.Contains(strSelectedObject) || conVal.UniqueRecipients.Contains(strMailbox))
                                        {
                                            // A conversation already kept earlier in the run is
                                            // skipped. Otherwise it gets a First Arrived item row
                                            // and a Nil response row, built from the
                                            // conversation's own summary: its first item id, its
                                            // first unique sender and its last delivery time.
                                            if (!lstRecConversation.Any(n => n == conVal.Id.UniqueId))
                                            {
                                                DataRow driteEnu = dtConversationItemId.NewRow();
                                                driteEnu.SetField<string>("ConId", conVal.Id.UniqueId);
                                                driteEnu.SetField<string>("SubConID", strSubConID);
                                                driteEnu.SetField<string>("ItemName", "First Arrived");
                                                driteEnu.SetField<ItemId>("ItemID", conVal.ItemIds.First());
                                                driteEnu.SetField<string>("ItemSubject", conVal.Topic);
                                                driteEnu.SetField<DateTime>("ItemArrival", Convert.ToDateTime(conVal.LastDeliveryTime));
                                                dtConversationItemId.Rows.Add(driteEnu);

                                                DataRow drError = dtConversationEnu.NewRow();
                                                drError.SetField<string>("ConID", conVal.Id.UniqueId);
                                                drError.SetField<string>("SubConID", strSubConID);
                                                drError.SetField<string>("Subject", conVal.Topic);
                                                drError.SetField<string>("Sender", conVal.UniqueSenders.First());
                                                drError.SetField<DateTime>("ArrivedOn", Convert.ToDateTime(conVal.LastDeliveryTime));
                                                drError.SetField<string>("ResponseTime", "Nil");
                                                drError.SetField<ItemId>("ItemID", conVal.ItemIds.First());
                                                dtConversationEnu.Rows.Add(drError);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateConversation - III", ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateConversation - IV", ex.Message);
                    }
                    // Rows are stored per user, and only when the response table still has rows
                    // after the deletions. The DataSet takes all three tables, even if the summary
                    // or item table is empty. A user whose processing failed under IV still stores
                    // whatever rows were gathered before the failure.
                    if (dtConversationEnu.Rows.Count != 0)
                    {
                        isExist = true;
                        DataSet ds = new DataSet();
                        ds.Tables.Add(dtConversationEnu);
                        ds.Tables.Add(dtConversationTemp);
                        ds.Tables.Add(dtConversationItemId);
                        CreateStorageTables(ds);
                    }
                }
                // The report is exported once, after all users, and only if some user stored rows.
                // Only the first "[FENNODEX]" part of exVal is passed on.
                if (isExist)
                {
                    ExportUserReport(UserName, Password, lstRecAcc, exVal.Split(new string[] { "[FENNODEX]" }, StringSplitOptions.None).FirstOrDefault(), xmlData);
                }
                isExist = false;

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateConversation - V", ex.Message);
            }
        }
    }
}
