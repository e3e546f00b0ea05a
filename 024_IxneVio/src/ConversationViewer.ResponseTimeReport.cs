/*
 * Builds response-time report data for one or more mailboxes from Exchange Web Services
 * conversations, stores it, then loads the viewer. EnumerateConversation parses the user's
 * selection and date filter, then reads Inbox conversations for each mailbox returned by
 * GetUserProcess. It walks each conversation's messages in tree order, pairs each incoming message
 * with the mailbox's next reply, and fills per-message, per-conversation and marker DataTables.
 * Report CON3 takes a separate path that matches inbox messages with replies found in the Sent
 * Items of send-as shared mailboxes. Nested catch blocks log and skip failures per message, per
 * conversation and per mailbox.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Exchange.WebServices.Data;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ConversationViewer.xaml
    /// </summary>
    public partial class ConversationViewer : UserControl
    {
        /// <summary>
        /// Runs one full report pass. UI changes go only through Dispatcher.BeginInvoke, never by
        /// direct control access. UserName and Password are only passed on to LoadConversation.
        /// lstProperty[0] carries the date filter: FieldValue names the mode and FieldDate holds
        /// either two dates joined by '&amp;' or a single date. lstIgnoreDays[0], when present,
        /// supplies working hours, holiday dates and week-off days, which shift an arrival time
        /// before its response time is measured.
        /// </summary>
        private void EnumerateConversation(string UserName, string Password, List<ConversationFilterValue> lstProperty, List<Holiday> lstIgnoreDays)
        {
            try
            {
                try
                {
                    // BeginInvoke queues the lambda on the UI thread and returns at once, so the
                    // status text and the hidden Refresh button appear asynchronously. The catch
                    // only sees failures to queue the call, not exceptions thrown inside the
                    // lambda.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                   (Action)(() =>
                   {
                       objStatusUpdater.OnProcessStatusUpdate("Connecting to the Service...");
                       btnRefresh.Visibility = Visibility.Collapsed;
                   }));
                }
                catch (Exception exSetStatus)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateConversation", exSetStatus.Message);
                }
                // intExAc and intCount are CON3 counters of inbox messages and of all messages,
                // and both are reset per conversation. outcount counts shared-mailbox sent
                // messages and is not reset anywhere in this method, so its value keeps growing
                // across conversations and mailboxes.
                int intExAc = 0, intCount = 0, outcount = 0;
                string strToday = PgConversationInitial.strUserSelection.Split('%')[0].Trim();
                // strUserSelection is split on '%' into a typed mailbox part and the selected
                // object. Without a '%' the [1] index throws, and the outermost catch logs it and
                // ends the run.
                string strSelectedObject = PgConversationInitial.strUserSelection.Split('%')[1].Trim();
                string strMailbox = strToday.Split(new string[] { "[VSS]" }, StringSplitOptions.None).Last();
                string strSelectedObjectType = strToday.Split(new string[] { "[VSS]" }, StringSplitOptions.None).First();
                // Both dates default to now and are replaced only for a range filter. For 'on or
                // after' and 'on or before' they are not used to filter messages. Instead, the
                // single FieldDate is checked against the last reply time when the conversation
                // summary is built.
                DateTime dtmStartDate = DateTime.Now, dtmEndDate = DateTime.Now;
                // A range FieldDate holds two dates separated by '&', such as 'd1 & d2'. Each part
                // is trimmed and parsed with Convert.ToDateTime in the current culture, and a
                // parse failure ends the run through the outermost catch.
                if (lstProperty[0].FieldValue.ToLower() != "on or after" && lstProperty[0].FieldValue.ToLower() != "on or before")
                {
                    dtmStartDate = Convert.ToDateTime(lstProperty[0].FieldDate.Split('&')[0].Trim());
                    dtmEndDate = Convert.ToDateTime(lstProperty[0].FieldDate.Split('&')[1].Trim());
                }
                string subject = string.Empty;
                // Maps a CON3 label of the form 'Arrived: X Replied: Y' to the measured TimeSpan.
                // It is cleared at the start of each CON3 conversation and feeds the threshold
                // count and the longest and shortest entries of that conversation.
                Dictionary<string, TimeSpan> Timedescription = new Dictionary<string, TimeSpan>();
                // The per-conversation counts from an earlier run are discarded, and
                // DeleteDatabaseStorage is called before any mailbox is read, so nothing from this
                // run has been stored yet at that point.
                Valuestore.sharemailboxexceedtimecount.Clear();
                DeleteDatabaseStorage();
                // Send-as users are generated for every selection type other than 'Mailbox',
                // except in reports CON1 and CON3. CON3 still reads lstsendasSharedMB further
                // down, and that list is not refreshed by this method for CON3.
                if (strSelectedObjectType != "Mailbox" && Valuestore.ReportName != "CON3" && Valuestore.ReportName != "CON1")
                {
                    GenerateSendAsUsers(strSelectedObjectType);
                }

                // The Key is the SMTP address used for impersonation, for the anchor header and as
                // the UserMailID default in every table. The Value is only shown in status text.
                Dictionary<string, string> lstProcessUser = GetUserProcess();

                // stateList spans all mailboxes. Ids kept by the multi-message path are recorded
                // here, so the single-message branch does not add rows for them again.
                List<string> stateList = new List<string>();
                // Set when any mailbox produced at least one response row. At the end it decides
                // between LoadConversation and DataNotAvailable.
                bool isSucessFull = false;

                ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");

                foreach (KeyValuePair<string, string> keyPairVal in lstProcessUser)
                {
                    int myCount = 0;
                    try
                    {
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                           (Action)(() =>
                           {
                               objStatusUpdater.OnProcessStatusUpdate("Processing Mailbox of " + keyPairVal.Value);
                           }));
                    }
                    catch (Exception exSetStatus)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateConversation", exSetStatus.Message);
                    }
                    // A new service object per mailbox keeps the impersonation and anchor header
                    // set for one mailbox from carrying over to the next.
                    ExchangeService esService = GetExchangeService();
                    string strMailBoxSpanArrival = string.Empty;
                    // strMailBoxSpanArrival stays empty for 'Mailbox' selections, which makes
                    // every 'From differs from span, or span is empty' test below pass. For other
                    // types, messages sent from the processed mailbox key itself are left out of
                    // those rows.
                    if (strSelectedObjectType != "Mailbox")
                    {
                        strMailBoxSpanArrival = keyPairVal.Key;
                    }
                    // Response table with one row per message taken into the report. ResponseTime
                    // holds 'SentIN', 'SentOut', 'Nil', or a formatted duration. UserMailID
                    // defaults to the mailbox key, so rows that don't set it still name the
                    // mailbox.
                    DataTable dtMailResponse = new DataTable();
                    dtMailResponse.TableName = "ConversationResponse_tbl";
                    dtMailResponse.Columns.Add("UserMailID", typeof(string));
                    dtMailResponse.Columns["UserMailID"].DefaultValue = keyPairVal.Key;
                    dtMailResponse.Columns.Add("ConID", typeof(string));
                    dtMailResponse.Columns.Add("SubConID", typeof(string));
                    dtMailResponse.Columns.Add("Subject", typeof(string));
                    dtMailResponse.Columns.Add("Sender", typeof(string));
                    dtMailResponse.Columns.Add("ArrivedOn", typeof(string));
                    dtMailResponse.Columns.Add("ResponseTime", typeof(string));
                    dtMailResponse.Columns.Add("ItemID", typeof(string));
                    // Summary table with one row per kept conversation. It holds the first and
                    // last reply times, the longest and shortest responses with their periods, and
                    // the conversation lifetime, all stored as strings.
                    DataTable dtCommInfo = new DataTable();
                    dtCommInfo.TableName = "ConversationInformation_tbl";
                    dtCommInfo.Columns.Add("UserMailID", typeof(string));
                    dtCommInfo.Columns["UserMailID"].DefaultValue = keyPairVal.Key;
                    dtCommInfo.Columns.Add("ConID", typeof(string));
                    dtCommInfo.Columns.Add("SubConID", typeof(string));
                    dtCommInfo.Columns.Add("FirstResponse", typeof(string));
                    dtCommInfo.Columns.Add("LastResponse", typeof(string));
                    dtCommInfo.Columns.Add("PeriodOfTopMost", typeof(string));
                    dtCommInfo.Columns.Add("TopmostResponseTime", typeof(string));
                    dtCommInfo.Columns.Add("PeriodOfLeastResponse", typeof(string));
                    dtCommInfo.Columns.Add("LeastResponseTime", typeof(string));
                    dtCommInfo.Columns.Add("LifeOfConversation", typeof(string));
                    // Marker table naming notable items of a conversation: 'First Arrived', 'Last
                    // Arrived', 'First Sent', 'Long Response' and 'Short Response', plus 'Last
                    // Sent', 'Nil' and 'None' in CON3. Column order matters, because CON3 code
                    // reads ItemSubject as index 5 and ItemArrival as index 6.
                    DataTable dtCommItemID = new DataTable();
                    dtCommItemID.TableName = "ConversationItemID_tbl";
                    dtCommItemID.Columns.Add("UserMailID", typeof(string));
                    dtCommItemID.Columns["UserMailID"].DefaultValue = keyPairVal.Key;
                    dtCommItemID.Columns.Add("ConID", typeof(string));
                    dtCommItemID.Columns.Add("SubConID", typeof(string));
                    dtCommItemID.Columns.Add("ItemName", typeof(string));
                    dtCommItemID.Columns.Add("ItemID", typeof(string));
                    dtCommItemID.Columns.Add("ItemSubject", typeof(string));
                    dtCommItemID.Columns.Add("ItemArrival", typeof(DateTime));
                    // CON3 scratch table with the marker schema. It is created once per mailbox
                    // and not cleared per conversation, so it accumulates the markers of every
                    // CON3 conversation of the mailbox. It reaches the stored DataSet only through
                    // the copy made into dtCommItemID.
                    DataTable dtFinalRecord = new DataTable();
                    dtFinalRecord.Columns.Add("UserMailID", typeof(string));
                    dtFinalRecord.Columns["UserMailID"].DefaultValue = keyPairVal.Key;
                    dtFinalRecord.Columns.Add("ConID", typeof(string));
                    dtFinalRecord.Columns.Add("SubConID", typeof(string));
                    dtFinalRecord.Columns.Add("ItemName", typeof(string));
                    dtFinalRecord.Columns.Add("ItemID", typeof(string));
                    dtFinalRecord.Columns.Add("ItemSubject", typeof(string));
                    dtFinalRecord.Columns.Add("ItemArrival", typeof(DateTime));
                    

                    try
                    {
                        // When CheckImpersonation allows it, every request on this service runs as
                        // the target mailbox. X-AnchorMailbox is removed and then added, so only
                        // one such header is present, and any header error is ignored.
                        if (CheckImpersonation(esService, keyPairVal.Key))
                        {                           
                            esService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, keyPairVal.Key);
                            try
                            {
                                esService.HttpHeaders.Remove("X-AnchorMailbox");
                                esService.HttpHeaders.Add("X-AnchorMailbox", keyPairVal.Key);
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            // Without impersonation, the query runs as the signed-in account,
                            // so only that account's own mailbox is read; other users are skipped.
                            esService.ImpersonatedUserId = null;
                            // The comparison ignores case. The continue moves straight to the next
                            // mailbox, so this mailbox also skips the table storage at the end of
                            // the loop body.
                            if (!string.Equals(keyPairVal.Key, Valuestore.UserName, StringComparison.OrdinalIgnoreCase))
                                continue;
                        }
                   
                        // Only the first 1000 Inbox conversations are requested. No further page
                        // is fetched, so conversations beyond that page are not reported.
                        ConversationIndexedItemView conItemView = new ConversationIndexedItemView(1000);
                        ICollection<Conversation> FirstList = esService.FindConversation(conItemView, WellKnownFolderName.Inbox);
                        // Select maps every conversation to a bool without filtering, so convCount
                        // is the total number of conversations returned. It is only used as the
                        // denominator in the status text.
                        int convCount = FirstList.Select(x => x.GlobalUniqueSenders.Contains(strSelectedObject)).Count();
                        foreach (Conversation conVal in FirstList)
                        {
                            try
                            {                                
                                // By operator precedence the test reads: (more than one message
                                // AND the selected object is among the senders AND the type is not
                                // Mailbox) OR (the type is Mailbox AND more than one message) OR
                                // the report is CON3. CON3 therefore takes every conversation
                                // here, and the else branch gets single-message or non-matching
                                // conversations.
                                if ((conVal.GlobalMessageCount != 1
                                    && conVal.GlobalUniqueSenders.Contains(strSelectedObject)
                                    && strSelectedObjectType != "Mailbox") || (strSelectedObjectType == "Mailbox" && conVal.GlobalMessageCount != 1 || Valuestore.ReportName == "CON3"))
                                {
                                    // Cancellation is checked once per qualifying conversation.
                                    // When isProcessEnded is true, the else branch below breaks
                                    // out of this mailbox's conversation loop.
                                    if (objStatusUpdater.IsCancelRequested)
                                    {
                                        objStatusUpdater.CancelProcess();
                                       
                                    }
                                    if (!isProcessEnded)
                                    {
                                    
                                    myCount++;                                                                        
                                    string subconvId = null;
                                    // subconvId is the last 23 characters of the conversation id.
                                    // An id shorter than that makes Substring throw, and the
                                    // per-conversation catch logs it and skips the conversation.
                                    // CON3 uses a 24-character suffix instead.
                                    int stringIndex = conVal.Id.UniqueId.Length - 23;
                                    subconvId = conVal.Id.UniqueId.Substring(stringIndex).Trim();

                                    try
                                    {
                                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                           (Action)(() =>
                                           {
                                               objStatusUpdater.OnProcessStatusUpdate("Processing Conversation " + myCount + " out of " + convCount + ".\nSubject: " + conVal.Topic);
                                           }));
                                    }
                                    catch (Exception exSetStatus)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateConversation", exSetStatus.Message);
                                    }                              
                                    // These accumulators are per conversation.
                                    // arrivalfirstresponse is the shortest response in minutes,
                                    // with 0 meaning none yet. longestResponse is the largest and
                                    // totalResponse the sum. earliest is the arrival of the oldest
                                    // unanswered incoming message (MinValue when none is pending),
                                    // latest is the reply that answers it, and recentEarliest is
                                    // the most recent incoming arrival.
                                    double arrivalfirstresponse = 0;
                                        double longestResponse = 0;
                                        double totalResponse = 0.0;
                                        string strLongDayTopmostResponse = string.Empty;
                                        string strDateTimeTopmostResponse = string.Empty;
                                        string strDateTimeShortestResponse = string.Empty;
                                        string strShortDayShortestResponse = string.Empty;
                                        DateTime earliest = DateTime.MinValue;
                                        DateTime recentEarliest = DateTime.MinValue;
                                        DateTime latest = DateTime.MinValue;
                                        ConversationRecord cv = new ConversationRecord();
                                        cv.Title = conVal.Topic;
                                        ConversationRequest conRequest = new ConversationRequest();
                                        conRequest.ConversationId = conVal.Id.UniqueId;
                                        Collection<ConversationRequest> requestCollection = new Collection<ConversationRequest>();
                                        requestCollection.Add(conRequest);

                                        // Properties requested for each conversation item.
                                        // Received time, sender, id and item class drive all the
                                        // pairing and filtering below.
                                        PropertySet itemSet = new PropertySet(BasePropertySet.FirstClassProperties, ItemSchema.TextBody, ItemSchema.DateTimeReceived, ItemSchema.DateTimeReceived, EmailMessageSchema.From, ItemSchema.InReplyTo, EmailMessageSchema.Sender, ItemSchema.IsFromMe, ItemSchema.ConversationId, ItemSchema.Id);
                                        Collection<FolderId> folderCollection;
                                        // The list is passed as the folders to ignore, so items in
                                        // Deleted Items, Drafts and Contacts are left out of the
                                        // conversation. Both report branches build the same list.
                                        if (Valuestore.ReportName != "CON3")
                                          folderCollection = new Collection<FolderId>(new FolderId[] { WellKnownFolderName.DeletedItems, WellKnownFolderName.Drafts, WellKnownFolderName.Contacts });
                                        else
                                            folderCollection = new Collection<FolderId>(new FolderId[] { WellKnownFolderName.DeletedItems, WellKnownFolderName.Drafts, WellKnownFolderName.Contacts });

                                        if (Valuestore.ReportName != "CON3")
                                        {
                                            // One request for this conversation.
                                            // TreeOrderDescending combined with the Reverse call
                                            // below walks the nodes in ascending tree order.
                                            ServiceResponseCollection<GetConversationItemsResponse> conItems = esService.GetConversationItems(requestCollection, itemSet, folderCollection, ConversationSortOrder.TreeOrderDescending);

                                            // innerreply, innerEmail and itemId remember the
                                            // previous incoming message, so a later incoming
                                            // message can emit a 'Nil' row for it.
                                            string innerreply = string.Empty;
                                            string innerEmail = string.Empty;

                                            string itemId = string.Empty;
                                            // lastItemId and lasttime are overwritten for every
                                            // node before any filter runs. After the walk they
                                            // describe the final node and feed the 'Last Arrived'
                                            // marker.
                                            string lastItemId = string.Empty;
                                            DateTime lasttime = DateTime.MinValue;
                                            // OldestDateTimeReceived is taken from the first node
                                            // walked and drives the date-range check for every
                                            // node, so a conversation is included or excluded as a
                                            // whole.
                                            bool firsttime1 = false;
                                            DateTime OldestDateTimeReceived = DateTime.Now;
                                            foreach (GetConversationItemsResponse conRes in conItems)
                                            {
                                                try
                                                {
                                                    // intConCount starts as the node count and drops by
                                                    // one per non-delivery report, while intValueGen
                                                    // counts accepted messages, so equality marks the
                                                    // last accepted message. Example: four nodes with
                                                    // one report before the end finish with both values
                                                    // at 3 on the final message.
                                                    int intConCount = conRes.Conversation.ConversationNodes.Count();
                                                    int intValueGen = 0;
                                                    bool isBelongToGlobal = false;
                                                    string longResponseItemId = string.Empty, shortResponseItemId = string.Empty;
                                                    bool bInternal = false, bExternal = false;
                                                    if (IsInternalFix == true)
                                                    {
                                                        foreach (var items in conRes.Conversation.ConversationNodes.Select(x => x.Items).ToList())
                                                        {
                                                            if (!(items.First() as EmailMessage).From.Address.ToLower().Contains(Valuestore.UserName.Split('@')[1].Trim()))
                                                            {
                                                                bExternal = true;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    if (bExternal == true || IsInternalFix == false)
                                                    {
                                                        // Each node contributes only its first item. If that
                                                        // item is not an EmailMessage, emailMessage is null,
                                                        // and the per-node catch logs the resulting
                                                        // exception and skips the node.
                                                        foreach (ConversationNode conItem in conRes.Conversation.ConversationNodes.Reverse())
                                                        {
                                                            try
                                                            {
                                                                EmailMessage emailMessage = conItem.Items.FirstOrDefault() as EmailMessage;
                                                                string strReply = string.Empty;
                                                                lasttime = emailMessage.DateTimeReceived;
                                                                lastItemId = emailMessage.Id.UniqueId;
                                                                if (firsttime1 == false)
                                                                {
                                                                    OldestDateTimeReceived = emailMessage.DateTimeReceived;
                                                                    firsttime1 = true;

                                                                }
                                                                // The date test uses OldestDateTimeReceived, not
                                                                // this message's own time. With an 'on or after' or
                                                                // 'on or before' filter every message passes here,
                                                                // and inclusion is decided at summary time instead.
                                                                if (OldestDateTimeReceived >= dtmStartDate && OldestDateTimeReceived <= dtmEndDate || (lstProperty[0].FieldValue.ToLower() == "on or after" || lstProperty[0].FieldValue.ToLower() == "on or before"))
                                                                {
                                                                    // Non-delivery reports produce no rows. They only
                                                                    // lower intConCount in the else branch, which keeps
                                                                    // the last-message test aligned.
                                                                    if (emailMessage.ItemClass != "REPORT.IPM.Note.NDR")
                                                                    {
                                                                        intValueGen += 1;
                                                                        try
                                                                        {
                                                                            // Rebinding the message to read integer extended
                                                                            // property 4225 costs one extra service call per
                                                                            // message. Codes 102, 103 and 104 map to the reply
                                                                            // labels, and other values leave strReply empty.
                                                                            // When the property is absent, ExtendedProperties[0]
                                                                            // throws and the label becomes 'NOREPLY'.
                                                                            ExtendedPropertyDefinition ExtendedPropertyDefinition = new ExtendedPropertyDefinition(4225, MapiPropertyType.Integer);
                                                                            PropertySet PropertySet = new PropertySet() { ExtendedPropertyDefinition };
                                                                            int iValue = Convert.ToInt32(EmailMessage.Bind(esService, emailMessage.Id, PropertySet).ExtendedProperties[0].Value);
                                                                            switch (iValue)
                                                                            {
                                                                                case 102:
                                                                                    strReply = "REPLYTOSENDER";
                                                                                    break;
                                                                                case 103:
                                                                                    strReply = "REPLYTOALL";
                                                                                    break;
                                                                                case 104:
                                                                                    strReply = "FORWARD";
                                                                                    break;
                                                                            }
                                                                        }
                                                                        catch (Exception)
                                                                        {
                                                                            strReply = "NOREPLY";
                                                                        }
                                                                        // A message not sent from the selected mailbox
                                                                        // counts as incoming. Both addresses are trimmed and
                                                                        // lowercased before they are compared.
                                                                        if (emailMessage.From.Address.ToLower().Trim() != strMailbox.ToLower().Trim())
                                                                        {
                                                                            // Taken for an incoming message while an earlier one
                                                                            // is still unanswered, or for the last accepted
                                                                            // message. earliest is not moved here, so a response
                                                                            // is measured from the first unanswered arrival.
                                                                            // Example: arrivals at 09:00 and 09:40 followed by a
                                                                            // reply at 10:00 give 60 minutes, not 20.
                                                                            if (earliest != DateTime.MinValue || intConCount == intValueGen)
                                                                            {
                                                                                // Messages from the processed mailbox key itself are
                                                                                // skipped here unless the span key is empty, as it
                                                                                // is for 'Mailbox' selections.
                                                                                if (emailMessage.From.Address != strMailBoxSpanArrival || String.IsNullOrEmpty(strMailBoxSpanArrival))
                                                                                {
                                                                                    // Not the last message. The previous incoming
                                                                                    // message, described by innerEmail, recentEarliest
                                                                                    // and itemId, gets a 'Nil' row. The row is added
                                                                                    // only if that message's label was 'NOREPLY', or if
                                                                                    // both it and this message carry 'REPLYTOSENDER'.
                                                                                    if (intConCount != intValueGen)
                                                                                    {
                                                                                        DataRow drMessageResponse = dtMailResponse.NewRow();
                                                                                        drMessageResponse.SetField("ConID", conVal.Id.UniqueId);
                                                                                        drMessageResponse.SetField("SubConID", subconvId);
                                                                                        drMessageResponse.SetField("Subject", conVal.Topic);
                                                                                        drMessageResponse.SetField("Sender", innerEmail);
                                                                                        drMessageResponse.SetField("ArrivedOn", recentEarliest);
                                                                                        drMessageResponse.SetField("ResponseTime", "Nil");
                                                                                        drMessageResponse.SetField("ItemID", itemId);
                                                                                        if (innerreply == "NOREPLY" | (innerreply == "REPLYTOSENDER" && strReply == "REPLYTOSENDER"))
                                                                                        {
                                                                                            dtMailResponse.Rows.Add(drMessageResponse);
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        // The last accepted message gets its own 'Nil' row,
                                                                                        // since no reply can follow it. It also becomes the
                                                                                        // 'First Arrived' marker if the conversation has
                                                                                        // none yet.
                                                                                        DataRow drMessageResponse1 = dtMailResponse.NewRow();
                                                                                        drMessageResponse1.SetField("ConID", conVal.Id.UniqueId);
                                                                                        drMessageResponse1.SetField("SubConID", subconvId);
                                                                                        drMessageResponse1.SetField("Subject", conVal.Topic);
                                                                                        drMessageResponse1.SetField("Sender", emailMessage.From.Address);
                                                                                        drMessageResponse1.SetField("ArrivedOn", emailMessage.DateTimeReceived);
                                                                                        drMessageResponse1.SetField("ResponseTime", "Nil");
                                                                                        drMessageResponse1.SetField("ItemID", emailMessage.Id.UniqueId);
                                                                                        dtMailResponse.Rows.Add(drMessageResponse1);
                                                                                        // The query scans this mailbox's marker rows for the
                                                                                        // conversation id, so each conversation keeps at
                                                                                        // most one 'First Arrived' marker.
                                                                                        if (!dtCommItemID.AsEnumerable().Where(x => x.Field<string>("ConID") == conVal.Id.UniqueId).Any(x => x.Field<string>("ItemName") == "First Arrived"))
                                                                                        {
                                                                                            DataRow drFinMsg = dtCommItemID.NewRow();
                                                                                            // 'ConId' resolves to the ConID column, because
                                                                                            // DataColumnCollection falls back to a
                                                                                            // case-insensitive name match when no exact match
                                                                                            // exists.
                                                                                            drFinMsg.SetField("ConId", conVal.Id.UniqueId);
                                                                                            drFinMsg.SetField("SubConID", subconvId);
                                                                                            drFinMsg.SetField("ItemName", "First Arrived");
                                                                                            drFinMsg.SetField("ItemID", emailMessage.Id.UniqueId.ToString());
                                                                                            drFinMsg.SetField("ItemSubject", conVal.Topic);
                                                                                            drFinMsg.SetField("ItemArrival", emailMessage.DateTimeReceived);
                                                                                            dtCommItemID.Rows.Add(drFinMsg);
                                                                                        }                                                                                         
                                                                                    }
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                // This is the first incoming message with nothing
                                                                                // pending. It starts a new pair by setting earliest,
                                                                                // gets a 'SentIN' row, and becomes the 'First
                                                                                // Arrived' marker if that is missing.
                                                                                earliest = emailMessage.DateTimeReceived;
                                                                                DataRow drMessageResponse = dtMailResponse.NewRow();
                                                                                drMessageResponse.SetField("ConID", conVal.Id.UniqueId);
                                                                                drMessageResponse.SetField("SubConID", subconvId);
                                                                                drMessageResponse.SetField("Subject", conVal.Topic);
                                                                                drMessageResponse.SetField("Sender", emailMessage.From.Address);
                                                                                drMessageResponse.SetField("ArrivedOn", emailMessage.DateTimeReceived);
                                                                                drMessageResponse.SetField("ResponseTime", "SentIN");
                                                                                drMessageResponse.SetField("ItemID", emailMessage.Id.UniqueId);
                                                                                dtMailResponse.Rows.Add(drMessageResponse);
                                                                                if (!dtCommItemID.AsEnumerable().Where(x => x.Field<string>("ConID") == conVal.Id.UniqueId).Any(x => x.Field<string>("ItemName") == "First Arrived"))
                                                                                {
                                                                                    DataRow drFinMsg = dtCommItemID.NewRow();
                                                                                    drFinMsg.SetField("ConId", conVal.Id.UniqueId);
                                                                                    drFinMsg.SetField("SubConID", subconvId);
                                                                                    drFinMsg.SetField("ItemName", "First Arrived");
                                                                                    drFinMsg.SetField("ItemID", emailMessage.Id.UniqueId.ToString());
                                                                                    drFinMsg.SetField("ItemSubject", conVal.Topic);
                                                                                    drFinMsg.SetField("ItemArrival", emailMessage.DateTimeReceived);
                                                                                    dtCommItemID.Rows.Add(drFinMsg);
                                                                                }                                                                              
                                                                            }
                                                                            // Every incoming message, whichever row it produced,
                                                                            // becomes the 'previous incoming' message for the
                                                                            // next one. bInternal records that the conversation
                                                                            // has at least one such message, which enables the
                                                                            // summary.
                                                                            innerEmail = emailMessage.From.Address;
                                                                            innerreply = strReply;
                                                                            itemId = emailMessage.Id.UniqueId;
                                                                            recentEarliest = emailMessage.DateTimeReceived;
                                                                            bInternal = true;
                                                                        }
                                                                        else if (earliest != DateTime.MinValue)
                                                                        {
                                                                            // A mailbox message sent while an incoming one is
                                                                            // pending is the reply. The pair block below
                                                                            // completes the pair at once, so only the first such
                                                                            // reply counts, and later replies fall to the
                                                                            // 'SentOut' branch.
                                                                            latest = emailMessage.DateTimeReceived;
                                                                        }
                                                                        else if (emailMessage.From.Address != strMailBoxSpanArrival || String.IsNullOrEmpty(strMailBoxSpanArrival))
                                                                        {
                                                                            // A mailbox message with nothing pending is logged
                                                                            // as 'SentOut'. When it opens the conversation, it
                                                                            // also becomes the 'First Arrived' marker.
                                                                            DataRow drMessageResponse = dtMailResponse.NewRow();
                                                                            drMessageResponse.SetField("ConID", conVal.Id.UniqueId);
                                                                            drMessageResponse.SetField("SubConID", subconvId);
                                                                            drMessageResponse.SetField("Subject", conVal.Topic);
                                                                            drMessageResponse.SetField("Sender", emailMessage.From.Address);
                                                                            drMessageResponse.SetField("ArrivedOn", emailMessage.DateTimeReceived);
                                                                            drMessageResponse.SetField("ResponseTime", "SentOut");
                                                                            drMessageResponse.SetField("ItemID", emailMessage.Id.UniqueId);
                                                                            dtMailResponse.Rows.Add(drMessageResponse);
                                                                            if (!dtCommItemID.AsEnumerable().Where(x => x.Field<string>("ConID") == conVal.Id.UniqueId).Any(x => x.Field<string>("ItemName") == "First Arrived"))
                                                                            {
                                                                                DataRow drFinMsg = dtCommItemID.NewRow();
                                                                                drFinMsg.SetField("ConId", conVal.Id.UniqueId);
                                                                                drFinMsg.SetField("SubConID", subconvId);
                                                                                drFinMsg.SetField("ItemName", "First Arrived");
                                                                                drFinMsg.SetField("ItemID", emailMessage.Id.UniqueId.ToString());
                                                                                drFinMsg.SetField("ItemSubject", conVal.Topic);
                                                                                drFinMsg.SetField("ItemArrival", emailMessage.DateTimeReceived);
                                                                                dtCommItemID.Rows.Add(drFinMsg);
                                                                            }
                                                                        }
                                                                        // A pair is complete. earliest is first shifted for
                                                                        // working hours and non-working days, then the gap
                                                                        // to latest gives the response time in minutes.
                                                                        if (earliest != DateTime.MinValue && latest != DateTime.MinValue)
                                                                        {
                                                                            // Only the first entry of lstIgnoreDays is read. An
                                                                            // empty list leaves earliest as received.
                                                                            if (lstIgnoreDays.Count != 0)
                                                                            {
                                                                                try
                                                                                {
                                                                                    DateTime validTimeExByHoliday = DateTime.MinValue;
                                                                                    if (lstIgnoreDays[0].WorkHours != null)
                                                                                    {
                                                                                        TimeSpan temp = earliest.TimeOfDay;
                                                                                        // Working hours come from the first two WorkHours
                                                                                        // entries, to the minute. Example with 09:00 to
                                                                                        // 18:00: an arrival at 20:15 moves to 09:00 the next
                                                                                        // day, 07:30 moves to 09:00 the same day, and 11:00
                                                                                        // stays as it is.
                                                                                        TimeSpan ts = new TimeSpan(lstIgnoreDays[0].WorkHours[0].Hours, lstIgnoreDays[0].WorkHours[0].Minutes, 0);
                                                                                        TimeSpan tsEnd = new TimeSpan(lstIgnoreDays[0].WorkHours[1].Hours, lstIgnoreDays[0].WorkHours[1].Minutes, 0);
                                                                                        // The arrival is compared with the start and end as
                                                                                        // one time of day. If no branch matches,
                                                                                        // validTimeExByHoliday stays MinValue and is passed
                                                                                        // on as it is.
                                                                                        if (temp >= ts && temp <= tsEnd)
                                                                                        {
                                                                                            validTimeExByHoliday = earliest;
                                                                                        }
                                                                                        else if (temp > tsEnd)
                                                                                        {
                                                                                            // After closing time the clock restarts at opening
                                                                                            // time on the next calendar day. The result is then
                                                                                            // passed to ExcludeNotWorkingDay together with the
                                                                                            // holiday dates.
                                                                                            validTimeExByHoliday = earliest.Date.AddDays(1) + ts;
                                                                                        }
                                                                                        else if (temp < ts)
                                                                                        {
                                                                                            validTimeExByHoliday = earliest.Date + ts;
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        validTimeExByHoliday = earliest;
                                                                                    }
                                                                                    // A null WeekOff is passed as an empty list instead.
                                                                                    // Any exception in this block is logged, and
                                                                                    // earliest keeps the value it had before the block.
                                                                                    if (lstIgnoreDays[0].WeekOff != null)
                                                                                    {
                                                                                        earliest = ExcludeNotWorkingDay(validTimeExByHoliday, lstIgnoreDays[0].DatesPack, lstIgnoreDays[0].WeekOff);
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        List<DayOfWeek> weekOff = new List<DayOfWeek>();
                                                                                        earliest = ExcludeNotWorkingDay(validTimeExByHoliday, lstIgnoreDays[0].DatesPack, weekOff);
                                                                                    }
                                                                                }
                                                                                catch (Exception ex)
                                                                                {
                                                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateConversation - TimeSpan", ex.Message);
                                                                                }
                                                                            }
                                                                            // 'First Sent' marks the reply that completes the
                                                                            // conversation's first pair, and later pairs don't
                                                                            // replace it.
                                                                            if (!dtCommItemID.AsEnumerable().Where(x => x.Field<string>("ConID") == conVal.Id.UniqueId).Any(x => x.Field<string>("ItemName") == "First Sent"))
                                                                            {
                                                                                DataRow drFinMsg = dtCommItemID.NewRow();
                                                                                drFinMsg.SetField("ConId", conVal.Id.UniqueId);
                                                                                drFinMsg.SetField("SubConID", subconvId);
                                                                                drFinMsg.SetField("ItemName", "First Sent");
                                                                                drFinMsg.SetField("ItemID", emailMessage.Id.ToString());
                                                                                drFinMsg.SetField("ItemSubject", conVal.Topic);
                                                                                drFinMsg.SetField("ItemArrival", emailMessage.DateTimeReceived);
                                                                                dtCommItemID.Rows.Add(drFinMsg);
                                                                            }
                                                                            // strFirst uses a four-digit year, unlike the
                                                                            // 'dd-MMM-yy' strings used elsewhere. It overwrites
                                                                            // ArrivalDate on every pair, so the last pair's
                                                                            // arrival remains.
                                                                            string strFirst = earliest.ToString("dd-MMM-yyyy HH:mm:ss");
                                                                            // For the shortest response, 0 doubles as 'not set',
                                                                            // so a pair with a zero-minute gap is replaced by
                                                                            // the next pair.
                                                                            if (arrivalfirstresponse == 0)
                                                                            {
                                                                                TimeSpan tx = latest - earliest;
                                                                                arrivalfirstresponse = tx.TotalMinutes;
                                                                                strDateTimeShortestResponse = earliest.ToString("dd-MMM-yy HH:mm:ss");
                                                                                strShortDayShortestResponse = latest.ToString("dd-MMM-yy HH:mm:ss");
                                                                                shortResponseItemId = emailMessage.Id.UniqueId.ToString();
                                                                            }
                                                                            else
                                                                            {
                                                                                TimeSpan tx = latest - earliest;
                                                                                if (tx.TotalMinutes < arrivalfirstresponse)
                                                                                {
                                                                                    tx = latest - earliest;
                                                                                    arrivalfirstresponse = tx.TotalMinutes;
                                                                                    strDateTimeShortestResponse = earliest.ToString("dd-MMM-yy HH:mm:ss");
                                                                                    strShortDayShortestResponse = latest.ToString("dd-MMM-yy HH:mm:ss");
                                                                                    shortResponseItemId = emailMessage.Id.UniqueId.ToString();
                                                                                }
                                                                            }
                                                                            // FirstResponse keeps the earliest reply time seen.
                                                                            // Stored strings are parsed back with
                                                                            // Convert.ToDateTime, so the 'dd-MMM-yy' text must
                                                                            // stay parseable in the current culture.
                                                                            if (!String.IsNullOrEmpty(cv.FirstResponse))
                                                                            {
                                                                                if (Convert.ToDateTime(cv.FirstResponse) > latest)
                                                                                {
                                                                                    cv.FirstResponse = latest.ToString("dd-MMM-yy HH:mm:ss");
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                cv.FirstResponse = latest.ToString("dd-MMM-yy HH:mm:ss");
                                                                            }
                                                                            cv.ArrivalDate = strFirst;
                                                                            // SpanArrival starts as the first ArrivedOn value
                                                                            // among this conversation's response rows. It is
                                                                            // replaced by the 'First Arrived' marker time when
                                                                            // that is earlier, and it is the start point of the
                                                                            // conversation lifetime.
                                                                            cv.SpanArrival = dtMailResponse.AsEnumerable().Where(x => x.Field<string>("ConID") == conVal.Id.UniqueId).Select(x => x.Field<string>("ArrivedOn")).ToList().FirstOrDefault();
                                                                            var firstTimeRecord = dtCommItemID.AsEnumerable().Where(x => x.Field<string>("ConID") == conVal.Id.UniqueId).Where(x => x.Field<string>("ItemName") == "First Arrived").Select(x => x.Field<DateTime?>("ItemArrival").Value.ToString("dd-MMM-yy HH:mm:ss")).ToList().FirstOrDefault();
                                                                            // Convert.ToDateTime(null) returns
                                                                            // DateTime.MinValue. A missing marker therefore
                                                                            // compares as earliest and sets SpanArrival to null.
                                                                            if (DateTime.Compare(Convert.ToDateTime(firstTimeRecord), Convert.ToDateTime(cv.SpanArrival)) < 0 || cv.SpanArrival == null)
                                                                            {
                                                                                cv.SpanArrival = firstTimeRecord;
                                                                            }
                                                                            // totalResponse sums every pair's gap in minutes.
                                                                            // The longest gap keeps its arrival and reply
                                                                            // strings, plus the reply's id for the 'Long
                                                                            // Response' marker.
                                                                            TimeSpan tmsp = latest - earliest;
                                                                            totalResponse = totalResponse + tmsp.TotalMinutes;
                                                                            tmsp = latest - earliest;
                                                                            if (tmsp.TotalMinutes > longestResponse)
                                                                            {
                                                                                tmsp = latest - earliest;
                                                                                longestResponse = tmsp.TotalMinutes;
                                                                                strLongDayTopmostResponse = earliest.ToString("dd-MMM-yy HH:mm:ss");
                                                                                strDateTimeTopmostResponse = latest.ToString("dd-MMM-yy HH:mm:ss");
                                                                                longResponseItemId = emailMessage.Id.UniqueId.ToString();
                                                                            }
                                                                            // LastResponse keeps the latest reply time seen. It
                                                                            // also decides inclusion under 'on or after' and 'on
                                                                            // or before' filters.
                                                                            if (!String.IsNullOrEmpty(cv.LastResponse))
                                                                            {
                                                                                if (Convert.ToDateTime(cv.LastResponse) < latest)
                                                                                {
                                                                                    cv.LastResponse = latest.ToString("dd-MMM-yy HH:mm:ss");
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                cv.LastResponse = latest.ToString("dd-MMM-yy HH:mm:ss");
                                                                            }
                                                                            // The reply's own row carries the measured response
                                                                            // time for its pair.
                                                                            DataRow drMessageResponse1 = dtMailResponse.NewRow();
                                                                            drMessageResponse1.SetField("ConID", conVal.Id.UniqueId);
                                                                            drMessageResponse1.SetField("SubConID", subconvId);
                                                                            drMessageResponse1.SetField("Subject", conVal.Topic);
                                                                            drMessageResponse1.SetField("Sender", emailMessage.From.Address);
                                                                            drMessageResponse1.SetField("ArrivedOn", emailMessage.DateTimeReceived);
                                                                            drMessageResponse1.SetField("ItemID", emailMessage.Id.UniqueId);
                                                                            tmsp = latest - earliest;
                                                                            // The duration text lists each non-zero part (weeks,
                                                                            // days, hours, minutes), each followed by ', ', then
                                                                            // cuts the final two characters. Example: 1625
                                                                            // minutes is 1 day, 3 hours and 5 minutes, giving '1
                                                                            // day, 3 hrs, 5 mins'; seconds are dropped. Under
                                                                            // one minute the raw minute value is written, such
                                                                            // as '0.5'.
                                                                            TimeSpan y = TimeSpan.FromMinutes(tmsp.TotalMinutes);
                                                                            if (y.TotalMinutes >= 1)
                                                                            {
                                                                                string tem = string.Format("{0}{1}{2}{3}", y.Days / 7 > 0 ? string.Format("{0:0} week{1}, ", y.Days / 7, y.Days / 7 == 1 ? String.Empty : "s") : string.Empty, y.Days % 7 > 0 ? string.Format("{0:0} day{1}, ", y.Days % 7, y.Days % 7 == 1 ? String.Empty : "s") : string.Empty, y.Hours > 0 ? string.Format("{0:0} hr{1}, ", y.Hours, y.Hours == 1 ? String.Empty : "s") : string.Empty, y.Minutes > 0 ? string.Format("{0:0} min{1}, ", y.Minutes, y.Minutes == 1 ? String.Empty : "s") : string.Empty);
                                                                                tem = tem.Substring(0, tem.Length - 2);
                                                                                drMessageResponse1.SetField("ResponseTime", tem);
                                                                            }
                                                                            else
                                                                            {
                                                                                drMessageResponse1.SetField("ResponseTime", y.TotalMinutes.ToString());
                                                                            }
                                                                            dtMailResponse.Rows.Add(drMessageResponse1);
                                                                            // Resetting both ends closes the pair, so the next
                                                                            // incoming message starts a new one.
                                                                            earliest = DateTime.MinValue;
                                                                            latest = DateTime.MinValue;
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        // Shrinking the expected count keeps the
                                                                        // last-message test aligned when a non-delivery
                                                                        // report is skipped.
                                                                        intConCount = intConCount - 1;
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception ex3)
                                                            {
                                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateConversation - I", ex3.Message);
                                                            }
                                                        }
                                                    }
                                                    // 'Last Arrived' points at the final node walked,
                                                    // whatever the date filter or sender. It is skipped
                                                    // only when no node set lastItemId.
                                                    if (!dtCommItemID.AsEnumerable().Where(x => x.Field<string>("ConID") == conVal.Id.UniqueId).Any(x => x.Field<string>("ItemName") == "Last Arrived") && !string.IsNullOrEmpty(lastItemId))
                                                    {
                                                        DataRow drFinMsg = dtCommItemID.NewRow();
                                                        drFinMsg.SetField("ConId", conVal.Id.UniqueId);
                                                        drFinMsg.SetField("SubConID", subconvId);
                                                        drFinMsg.SetField("ItemName", "Last Arrived");
                                                        drFinMsg.SetField("ItemID", lastItemId);
                                                        drFinMsg.SetField("ItemSubject", conVal.Topic);
                                                        drFinMsg.SetField("ItemArrival", lasttime);
                                                        dtCommItemID.Rows.Add(drFinMsg);
                                                    }
                                                    // The summary is built only when the conversation
                                                    // had an incoming message. Otherwise
                                                    // isBelongToGlobal stays false, and the
                                                    // conversation's rows are removed below.
                                                    if (bInternal)
                                                    {
                                                        try
                                                        {
                                                            // Total, shortest and longest are formatted like the
                                                            // per-row durations. Values under one minute,
                                                            // including 0 when no pair was completed, are
                                                            // written as plain numbers.
                                                            TimeSpan totalSpan = TimeSpan.FromMinutes(totalResponse);
                                                            TimeSpan y = TimeSpan.FromMinutes(longestResponse);
                                                            TimeSpan z = TimeSpan.FromMinutes(arrivalfirstresponse);
                                                            if (totalResponse >= 1)
                                                            {
                                                                string tem = string.Format("{0}{1}{2}{3}", totalSpan.Days / 7 > 0 ? string.Format("{0:0} week{1}, ", totalSpan.Days / 7, totalSpan.Days / 7 == 1 ? String.Empty : "s") : string.Empty, totalSpan.Days % 7 > 0 ? string.Format("{0:0} day{1}, ", totalSpan.Days % 7, totalSpan.Days % 7 == 1 ? String.Empty : "s") : string.Empty, totalSpan.Hours > 0 ? string.Format("{0:0} hr{1}, ", totalSpan.Hours, totalSpan.Hours == 1 ? String.Empty : "s") : string.Empty, totalSpan.Minutes > 0 ? string.Format("{0:0} min{1}, ", totalSpan.Minutes, totalSpan.Minutes == 1 ? String.Empty : "s") : string.Empty);
                                                                tem = tem.Substring(0, tem.Length - 2);
                                                                cv.TotalResponseTime = tem;
                                                            }
                                                            else
                                                            {
                                                                cv.TotalResponseTime = totalResponse.ToString();
                                                            }
                                                            if (arrivalfirstresponse >= 1)
                                                            {
                                                                string tem = string.Format("{0}{1}{2}{3}", z.Days / 7 > 0 ? string.Format("{0:0} week{1}, ", z.Days / 7, z.Days / 7 == 1 ? String.Empty : "s") : string.Empty, z.Days % 7 > 0 ? string.Format("{0:0} day{1}, ", z.Days % 7, z.Days % 7 == 1 ? String.Empty : "s") : string.Empty, z.Hours > 0 ? string.Format("{0:0} hr{1}, ", z.Hours, z.Hours == 1 ? String.Empty : "s") : string.Empty, z.Minutes > 0 ? string.Format("{0:0} min{1}, ", z.Minutes, z.Minutes == 1 ? String.Empty : "s") : string.Empty);
                                                                tem = tem.Substring(0, tem.Length - 2);
                                                                cv.LeastReponseTime = tem;
                                                            }
                                                            else
                                                            {
                                                                cv.LeastReponseTime = arrivalfirstresponse.ToString();

                                                            }
                                                            if (longestResponse >= 1)
                                                            {
                                                                string tem = string.Format("{0}{1}{2}{3}", y.Days / 7 > 0 ? string.Format("{0:0} week{1}, ", y.Days / 7, y.Days / 7 == 1 ? String.Empty : "s") : string.Empty, y.Days % 7 > 0 ? string.Format("{0:0} day{1}, ", y.Days % 7, y.Days % 7 == 1 ? String.Empty : "s") : string.Empty, y.Hours > 0 ? string.Format("{0:0} hr{1}, ", y.Hours, y.Hours == 1 ? String.Empty : "s") : string.Empty, y.Minutes > 0 ? string.Format("{0:0} min{1}, ", y.Minutes, y.Minutes == 1 ? String.Empty : "s") : string.Empty);
                                                                tem = tem.Substring(0, tem.Length - 2);
                                                                cv.TopmostReponseTime = tem;
                                                            }
                                                            else
                                                            {
                                                                cv.TopmostReponseTime = longestResponse.ToString();
                                                            }
                                                            // The period texts read '( Arrived: X  Replied: Y )'
                                                            // and are empty when no pair was completed.
                                                            if (!string.IsNullOrEmpty(strLongDayTopmostResponse) && !string.IsNullOrEmpty(strDateTimeTopmostResponse))
                                                            {
                                                                cv.PeriodOfTopMost = "( Arrived: " + strLongDayTopmostResponse + "  Replied: " + strDateTimeTopmostResponse + " )";
                                                            }
                                                            else
                                                            {
                                                                cv.PeriodOfTopMost = "";
                                                            }
                                                            if (!string.IsNullOrEmpty(strDateTimeShortestResponse) && !string.IsNullOrEmpty(strShortDayShortestResponse))
                                                            {
                                                                cv.PeriodOfLeastResponse = "( Arrived: " + strDateTimeShortestResponse + "  Replied: " + strShortDayShortestResponse + " )";
                                                            }
                                                            else
                                                            {
                                                                cv.PeriodOfLeastResponse = "";
                                                            }
                                                            // The lifetime runs from SpanArrival to the last
                                                            // ArrivedOn value among this conversation's response
                                                            // rows. It stays empty when SpanArrival is null.
                                                            string strLifeArrival = dtMailResponse.AsEnumerable().Where(x => x.Field<string>("ConID") == conVal.Id.UniqueId).Select(x => x.Field<string>("ArrivedOn")).ToList().LastOrDefault();
                                                            string strEndedDate = string.Empty;
                                                            if (cv.SpanArrival != null)
                                                            {                                                              
                                                                TimeSpan timeLife = Convert.ToDateTime(strLifeArrival) - Convert.ToDateTime(cv.SpanArrival);
                                                                if (timeLife.TotalMinutes >= 1)
                                                                {
                                                                    strEndedDate = string.Format("{0}{1}{2}{3}", timeLife.Days / 7 > 0 ? string.Format("{0:0} week{1}, ", timeLife.Days / 7, timeLife.Days / 7 == 1 ? String.Empty : "s") : string.Empty, timeLife.Days % 7 > 0 ? string.Format("{0:0} day{1}, ", timeLife.Days % 7, timeLife.Days % 7 == 1 ? String.Empty : "s") : string.Empty, timeLife.Hours > 0 ? string.Format("{0:0} hr{1}, ", timeLife.Hours, timeLife.Hours == 1 ? String.Empty : "s") : string.Empty, timeLife.Minutes > 0 ? string.Format("{0:0} min{1}, ", timeLife.Minutes, timeLife.Minutes == 1 ? String.Empty : "s") : string.Empty);
                                                                    strEndedDate = strEndedDate.Substring(0, strEndedDate.Length - 2);
                                                                }
                                                                else
                                                                {
                                                                    strEndedDate = timeLife.TotalMinutes.ToString();
                                                                }
                                                            }
                                                            DataRow drFinMsg1 = dtCommInfo.NewRow();
                                                            drFinMsg1.SetField("ConID", conVal.Id.UniqueId);
                                                            drFinMsg1.SetField("SubConID", subconvId);
                                                            drFinMsg1.SetField("FirstResponse", cv.FirstResponse);
                                                            drFinMsg1.SetField("LastResponse", cv.LastResponse);
                                                            drFinMsg1.SetField("PeriodOfTopMost", cv.PeriodOfTopMost);
                                                            drFinMsg1.SetField("TopmostResponseTime", cv.TopmostReponseTime);
                                                            drFinMsg1.SetField("PeriodOfLeastResponse", cv.PeriodOfLeastResponse);
                                                            drFinMsg1.SetField("LeastResponseTime", cv.LeastReponseTime);
                                                            drFinMsg1.SetField("LifeOfConversation", strEndedDate);
                                                            // Without a completed pair, LastResponse is null and
                                                            // Convert.ToDateTime yields MinValue, which never
                                                            // satisfies an 'on or after' check.
                                                            DateTime latestTime = Convert.ToDateTime(cv.LastResponse);
                                                            // A range filter, one whose FieldValue lacks ' or ',
                                                            // checks the first node's time against the start and
                                                            // end dates. 'after' and 'before' filters compare
                                                            // the last reply time with the single FieldDate.
                                                            if (!lstProperty[0].FieldValue.Contains(" or "))
                                                            {
                                                                isBelongToGlobal = (OldestDateTimeReceived >= dtmStartDate && OldestDateTimeReceived <= dtmEndDate);
                                                            }
                                                            else if (lstProperty[0].FieldValue.Contains(" after"))
                                                            {
                                                                isBelongToGlobal = latestTime >= Convert.ToDateTime(lstProperty[0].FieldDate.Trim());
                                                            }
                                                            else if (lstProperty[0].FieldValue.Contains(" before"))
                                                            {
                                                                isBelongToGlobal = latestTime <= Convert.ToDateTime(lstProperty[0].FieldDate.Trim());
                                                            }
                                                            if (isBelongToGlobal)
                                                            {
                                                                // The summary row is kept only if some response row
                                                                // of this mailbox, from any conversation so far, has
                                                                // the selected mailbox as sender.
                                                                if (dtMailResponse.AsEnumerable().Any(x => x.Field<string>("Sender").ToLower() == strMailbox.ToLower()))
                                                                {
                                                                    dtCommInfo.Rows.Add(drFinMsg1);
                                                                }

                                                            }
                                                            // The long and short response markers are added
                                                            // together whenever a longest response was recorded.
                                                            // Their ItemArrival receives the reply time string,
                                                            // which is converted into the DateTime column.
                                                            if (!string.IsNullOrEmpty(strDateTimeTopmostResponse))
                                                            {
                                                                DataRow drFinMsg3 = dtCommItemID.NewRow();
                                                                drFinMsg3.SetField("ConID", conVal.Id.UniqueId);
                                                                drFinMsg3.SetField("SubConID", subconvId);
                                                                drFinMsg3.SetField("ItemName", "Long Response");
                                                                drFinMsg3.SetField("ItemID", longResponseItemId);
                                                                drFinMsg3.SetField("ItemSubject", conVal.Topic);
                                                                drFinMsg3.SetField("ItemArrival", strDateTimeTopmostResponse);
                                                                dtCommItemID.Rows.Add(drFinMsg3);
                                                                DataRow drFinMsg4 = dtCommItemID.NewRow();
                                                                drFinMsg4.SetField("ConID", conVal.Id.UniqueId);
                                                                drFinMsg4.SetField("SubConID", subconvId);
                                                                drFinMsg4.SetField("ItemName", "Short Response");
                                                                drFinMsg4.SetField("ItemID", shortResponseItemId);
                                                                drFinMsg4.SetField("ItemSubject", conVal.Topic);
                                                                drFinMsg4.SetField("ItemArrival", strShortDayShortestResponse);
                                                                dtCommItemID.Rows.Add(drFinMsg4);
                                                            }
                                                        }
                                                        catch (Exception ex4)
                                                        {
                                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateConversation - Gone", ex4.Message);
                                                        }
                                                    }
                                                    // Conversations outside the filter lose all their
                                                    // response and marker rows. Those rows were only
                                                    // added and never accepted, so Delete removes them
                                                    // from the table outright rather than leaving
                                                    // deleted-state rows that later Field calls would
                                                    // trip over.
                                                    if (!isBelongToGlobal)
                                                    {
                                                        dtMailResponse.AsEnumerable().Where(r => r.Field<string>("ConID") == conVal.Id.UniqueId).ToList().ForEach(row => row.Delete());
                                                        dtCommItemID.AsEnumerable().Where(r => r.Field<string>("ConID") == conVal.Id.UniqueId).ToList().ForEach(row => row.Delete());
                                                       
                                                    }
                                                    else
                                                    {
                                                        // Kept ids are recorded so that the single-message
                                                        // branch skips them, including for later mailboxes.
                                                        stateList.Add(conVal.Id.UniqueId);
                                                    }

                                                }
                                                catch (Exception exSubConversation)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateConversation - II ", exSubConversation.Message);
                                                }

                                            }
                                        }
                                        else
                                        {
                                            // The CON3 path pairs this conversation's inbox
                                            // messages with replies found in the Sent Items of
                                            // each send-as shared mailbox, matched by the last 24
                                            // characters of the conversation id. It builds its own
                                            // markers, response rows and one summary row.
                                            if (Valuestore.ReportName == "CON3")
                                            {
                                                bool firsttime = false;
                                                ServiceResponseCollection<GetConversationItemsResponse> conItems = esService.GetConversationItems(requestCollection, itemSet, folderCollection, ConversationSortOrder.TreeOrderDescending);
                                                // The shared lists are class fields reused for every
                                                // conversation. Clearing them and the counters here
                                                // makes each list below describe only the current
                                                // conversation.
                                                newsharedMailboxList.Clear();
                                                TempInbox.Clear();
                                                Timedescription.Clear();
                                                SharedSentitems.Clear();
                                                TempOUtbox.Clear();
                                                intExAc = 0;
                                                intCount = 0;
                                                foreach (GetConversationItemsResponse conRes in conItems)
                                                {
                                                    string IParray = string.Empty;
                                                    foreach (var conItem in conRes.Conversation.ConversationNodes.Reverse())
                                                    {
                                                        // intExAc counts inbox messages and intCount counts
                                                        // all messages. Both are reset for each conversation.
                                                        intExAc++;
                                                        intCount++;
                                                        // Each node's first item is rebound in full, costing
                                                        // one service call per message. A non-EmailMessage
                                                        // item leaves emailMessage null, and the resulting
                                                        // exception ends this conversation through the
                                                        // per-conversation catch.
                                                        EmailMessage emailMessage = conItem.Items.FirstOrDefault() as EmailMessage;
                                                        EmailMessage ac = EmailMessage.Bind(esService, emailMessage.Id);
                                                        IParray = emailMessage.Id.ToString();
                                                        // subject comes from the first walked message and is
                                                        // used for every entry of this conversation, both
                                                        // shared-mailbox replies and inbox messages.
                                                        if (!firsttime)
                                                        {
                                                            subject = (ac as EmailMessage).Subject;
                                                            firsttime = true;
                                                        }
                                                        string fromEmail = (ac as EmailMessage).From.Address;
                                                        EmailAddressCollection toEmail = (ac as EmailMessage).ToRecipients;
                                                        StringBuilder toemail = new StringBuilder();
                                                        foreach (EmailAddress toAddss in toEmail)
                                                        {
                                                            toemail.Append(string.Format("{0}, ", toAddss.Address.ToString()));
                                                            toemail.Remove(toemail.Length - 1, 1);
                                                        }
                                                        // Sharedinboxcount is keyed by subject. Its Add sits
                                                        // outside any inner try, so an exception from it
                                                        // ends this conversation's CON3 processing through
                                                        // the per-conversation catch.
                                                        Sharedinboxcount.Add((ac as EmailMessage).Subject, (ac as EmailMessage).DateTimeReceived);
                                                        string receivedtime = (ac as EmailMessage).DateTimeReceived.ToString();
                                                        string sentTime = (ac as EmailMessage).DateTimeSent.ToString();
                                                        string mailboxtype = "SharedMailboxIncomingMail";
                                                        // inmailcount is the 1-based position among inbox
                                                        // messages and totalmailcount is the running total
                                                        // of all messages. For inbox entries the two values
                                                        // are equal when the entry is created.
                                                        ShareMailinbox share = new ShareMailinbox()
                                                        {
                                                            ObjectName = "SharedInbox",
                                                            MailSubject = subject,
                                                            totalmailcount = intCount.ToString(),
                                                            Conversationid = conVal.Id.UniqueId,
                                                            shtconversationid = conVal.Id.UniqueId.Substring(conVal.Id.UniqueId.Length - 24, 24),
                                                            FromAddress = fromEmail,
                                                            inmailcount = intExAc.ToString(),
                                                            mailboxtype = mailboxtype,
                                                            SentTime = sentTime,
                                                            Receivedtime = receivedtime,
                                                            ToAddress = toemail.ToString(),
                                                            emailitemid = ac.Id.ToString(),
                                                        };
                                                        newsharedMailboxList.Add(share);
                                                        TempInbox.Add(share);
                                                    }
                                                    // Every send-as shared mailbox in the list is
                                                    // searched for replies to this conversation.
                                                    foreach (KeyValuePair<string, string> keyshareMailboxVal in lstsendasSharedMB)
                                                    {
                                                        // Each shared mailbox gets a fresh service that
                                                        // impersonates it, with the anchor header set the
                                                        // same way as for the main mailbox.
                                                        ExchangeService esShareService = GetExchangeService();
                                                        esShareService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, keyshareMailboxVal.Key);
                                                        try
                                                        {
                                                            esShareService.HttpHeaders.Remove("X-AnchorMailbox");
                                                            esShareService.HttpHeaders.Add("X-AnchorMailbox", keyshareMailboxVal.Key);
                                                        }
                                                        catch
                                                        {

                                                        }
                                                        ConversationIndexedItemView conShareItemView = new ConversationIndexedItemView(1000);
                                                        // The shared mailbox's Sent Items conversations are
                                                        // searched again for each inbox conversation, and
                                                        // only the first 1000 are read.
                                                        foreach (Conversation conShareVal in esShareService.FindConversation(conShareItemView, WellKnownFolderName.SentItems))
                                                        {
                                                            // Conversations match when the last 24 characters of
                                                            // their ids are equal. Both suffixes are recomputed
                                                            // for each shared conversation.
                                                            string subsconvId = conVal.Id.UniqueId.Substring(conVal.Id.UniqueId.Length - 24, 24);
                                                            string subssconvId = conShareVal.Id.UniqueId.Substring(conShareVal.Id.UniqueId.Length - 24, 24);
                                                            bool is_same = false;
                                                            if (subsconvId == subssconvId)
                                                            {
                                                                is_same = true;
                                                            }
                                                            if (is_same)
                                                            {                                                                
                                                                // The single-conversation overload passes no anchor
                                                                // item and the same folders to ignore.
                                                                ConversationResponse conShareResult = esShareService.GetConversationItems(conShareVal.Id.UniqueId, itemSet, null, folderCollection, ConversationSortOrder.TreeOrderDescending);

                                                                foreach (ConversationNode conShareRes in conShareResult.ConversationNodes)
                                                                {
                                                                    // outcount and intCount advance for each sent
                                                                    // message but intExAc does not. After this loop
                                                                    // intExAc is the inbox count, and intCount exceeds
                                                                    // it by the number of sent messages.
                                                                    outcount++;
                                                                    intCount++;
                                                                    EmailMessage emailMessage1 = conShareRes.Items.FirstOrDefault() as EmailMessage;
                                                                    EmailMessage shareMailmessage1 = EmailMessage.Bind(esShareService, emailMessage1.Id);
                                                                    IParray = emailMessage1.Id.ToString();
                                                                    try
                                                                    {
                                                                    // Each sent item is recorded as 'Replied' under its
                                                                    // item id, with subject, sender, short id and
                                                                    // received time. Any exception from Add is ignored.
                                                                    Valuestore.SharedPermissionReplyList.Add(shareMailmessage1.Id.ToString(), new string[] {
                                                                            "Replied",
                                                                            subject,
                                                                            shareMailmessage1.From.Address,
                                                                            subssconvId,
                                                                            (shareMailmessage1 as EmailMessage).DateTimeReceived.ToString()
                                                                        });
                                                                    }
                                                                    catch
                                                                    {
                                                                    }

                                                                    EmailAddressCollection toEmailcoll = (shareMailmessage1 as EmailMessage).ToRecipients;
                                                                    StringBuilder toemail = new StringBuilder();
                                                                    foreach (EmailAddress toAddss in toEmailcoll)
                                                                    {
                                                                        toemail.Append(string.Format("{0}, ", toAddss.Address.ToString()));
                                                                        toemail.Remove(toemail.Length - 1, 1);
                                                                    }
                                                                    string receivedtime = (shareMailmessage1 as EmailMessage).DateTimeReceived.ToString();
                                                                    string sentTime = (shareMailmessage1 as EmailMessage).DateTimeSent.ToString();
                                                                    // Re-sorting after each add keeps SharedSentitems in
                                                                    // ascending sent-time order, so index 0 is the
                                                                    // earliest reply and the last index the latest.
                                                                    SharedSentitems.Add((shareMailmessage1 as EmailMessage).DateTimeSent);
                                                                    SharedSentitems.Sort();
                                                                    string mailboxtype = keyshareMailboxVal.Key.ToString();


                                                                    // Sent entries use the shared mailbox address as
                                                                    // both ObjectName and FromAddress. Their
                                                                    // Receivedtime and SentTime come from the sent
                                                                    // message.
                                                                    ShareMailinbox share = new ShareMailinbox()
                                                                    {
                                                                        ObjectName = keyshareMailboxVal.Key,
                                                                        MailSubject = subject,
                                                                        totalmailcount = intCount.ToString(),
                                                                        Conversationid = conShareVal.Id.UniqueId.ToString(),
                                                                        shtconversationid = subssconvId,
                                                                        FromAddress = keyshareMailboxVal.Key,
                                                                        inmailcount = intExAc.ToString(),
                                                                        mailboxtype = mailboxtype,
                                                                        SentTime = sentTime,
                                                                        Receivedtime = receivedtime,
                                                                        ToAddress = toemail.ToString(),
                                                                        outmailcount = outcount.ToString(),
                                                                        emailitemid = shareMailmessage1.Id.ToString(),
                                                                    };
                                                                    newsharedMailboxList.Add(share);
                                                                    TempOUtbox.Add(share);
                                                                }
                                                            }
                                                        }


                                                    }
                                                    // Inbox markers: position 1 becomes 'First Arrived',
                                                    // the entry whose totalmailcount equals the final
                                                    // inbox count becomes 'Last Arrived', and the rest
                                                    // become 'Nil'. Example: three inbox messages have
                                                    // counts 1, 2 and 3 and a final intExAc of 3, so
                                                    // message 1 is first, message 3 is last and message
                                                    // 2 is Nil. A single message is only 'First
                                                    // Arrived'.
                                                    foreach (ShareMailinbox ss in TempInbox)
                                                    {
                                                        DataRow drFinMsg = dtFinalRecord.NewRow();
                                                        if (ss.inmailcount == "1")
                                                        {
                                                            // Here UserMailID holds the sender's address, not
                                                            // the processed mailbox.
                                                            drFinMsg["UserMailID"] = ss.FromAddress;
                                                            drFinMsg["ConID"] = ss.Conversationid;
                                                            drFinMsg["SubConID"] = ss.shtconversationid;
                                                            drFinMsg["ItemName"] = "First Arrived";
                                                            // ItemID receives this message's own id.
                                                            drFinMsg["ItemID"] = ss.emailitemid;
                                                            drFinMsg["ItemSubject"] = ss.MailSubject;
                                                            drFinMsg["ItemArrival"] = ss.Receivedtime;
                                                            try
                                                            {

                                                                // A first-arrived inbox item is also listed as
                                                                // 'Noreply' under its item id. Any exception from
                                                                // Add is ignored.
                                                                Valuestore.SharedPermissionReplyList.Add(ss.emailitemid, new string[] {
                                                                            "Noreply",
                                                                            subject,
                                                                            ss.FromAddress,
                                                                            ss.shtconversationid,
                                                                            ss.Receivedtime
                                                                        });
                                                            }
                                                            catch
                                                            {
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (intExAc.ToString() == ss.totalmailcount)
                                                            {
                                                                drFinMsg["UserMailID"] = ss.FromAddress;
                                                                drFinMsg["ConID"] = ss.Conversationid;
                                                                drFinMsg["SubConID"] = ss.shtconversationid;
                                                                drFinMsg["ItemName"] = "Last Arrived";
                                                                drFinMsg["ItemID"] = ss.emailitemid;
                                                                drFinMsg["ItemSubject"] = ss.MailSubject;
                                                                drFinMsg["ItemArrival"] = ss.Receivedtime;
                                                            }
                                                            else
                                                            {
                                                                drFinMsg["UserMailID"] = ss.FromAddress;
                                                                drFinMsg["ConID"] = ss.Conversationid;
                                                                drFinMsg["SubConID"] = ss.shtconversationid;
                                                                drFinMsg["ItemName"] = "Nil";
                                                                drFinMsg["ItemID"] = ss.emailitemid;
                                                                drFinMsg["ItemSubject"] = ss.MailSubject;
                                                                drFinMsg["ItemArrival"] = ss.Receivedtime;
                                                            }

                                                        }

                                                        dtFinalRecord.Rows.Add(drFinMsg);

                                                    }
                                                    // sharemaxsent takes the earliest and sharemixsent
                                                    // the latest sent time. With no sent items both stay
                                                    // at now, but TempOUtbox is then empty too, because
                                                    // the two lists are filled together.
                                                    var sharemaxsent = DateTime.Now;
                                                    var sharemixsent = DateTime.Now;
                                                    if(SharedSentitems.Count !=0)
                                                    {
                                                         sharemaxsent = SharedSentitems[0];
                                                         sharemixsent = sharemaxsent;
                                                         sharemixsent = SharedSentitems[SharedSentitems.Count - 1];
                                                    }
                                                    foreach(ShareMailinbox ss in TempOUtbox)
                                                    {
                                                        DataRow drFinMsg = dtFinalRecord.NewRow();
                                                        // Sent markers are matched by comparing
                                                        // DateTime.ToString texts, so matching works to
                                                        // whole seconds in the current culture format. With
                                                        // a single sent item it becomes 'First Sent',
                                                        // because that test comes first.
                                                        if (ss.SentTime == sharemaxsent.ToString())
                                                        {
                                                            drFinMsg["UserMailID"] = ss.FromAddress;
                                                            drFinMsg["ConID"] = ss.Conversationid;
                                                            drFinMsg["SubConID"] = ss.shtconversationid;
                                                            drFinMsg["ItemName"] = "First Sent";
                                                            drFinMsg["ItemID"] = ss.emailitemid;
                                                            drFinMsg["ItemSubject"] = ss.MailSubject;
                                                            drFinMsg["ItemArrival"] = ss.Receivedtime;
                                                        }
                                                        else if (ss.SentTime == sharemixsent.ToString())
                                                        {
                                                            drFinMsg["UserMailID"] = ss.FromAddress;
                                                            drFinMsg["ConID"] = ss.Conversationid;
                                                            drFinMsg["SubConID"] = ss.shtconversationid;
                                                            drFinMsg["ItemName"] = "Last Sent";
                                                            drFinMsg["ItemID"] = ss.emailitemid;
                                                            drFinMsg["ItemSubject"] = ss.MailSubject;
                                                            drFinMsg["ItemArrival"] = ss.Receivedtime;
                                                        }
                                                        else
                                                        {
                                                            drFinMsg["UserMailID"] = ss.FromAddress;
                                                            drFinMsg["ConID"] = ss.Conversationid;
                                                            drFinMsg["SubConID"] = ss.shtconversationid;
                                                            drFinMsg["ItemName"] = "None";
                                                            drFinMsg["ItemID"] = ss.emailitemid;
                                                            drFinMsg["ItemSubject"] = ss.MailSubject;
                                                            drFinMsg["ItemArrival"] = ss.Receivedtime;
                                                        }

                                                        dtFinalRecord.Rows.Add(drFinMsg);
                                                    }

                                                    // Sorting on the DateTime ItemArrival column puts
                                                    // the markers in time order. ToTable returns a new
                                                    // table, so later conversations of this mailbox add
                                                    // their rows to the sorted copy.
                                                    DataView view = dtFinalRecord.DefaultView;
                                                    view.Sort = "ItemArrival ASC";
                                                    dtFinalRecord = view.ToTable();
                                                    // dtCommItemID is replaced by a copy holding every
                                                    // CON3 marker gathered for this mailbox so far, not
                                                    // only this conversation's markers.
                                                    dtCommItemID = dtFinalRecord.Copy();
                                                    DataRow drMessageResponse = dtMailResponse.NewRow();

                                                    // shareArrival carries the latest matched inbox
                                                    // arrival while the markers are walked in time
                                                    // order. A sent entry matched before any inbox entry
                                                    // is measured from the moment this line ran.
                                                    DateTime shareArrival = DateTime.Now;
                                                    string ff = string.Empty;
                                                    foreach (DataRow rss in dtCommItemID.Rows)
                                                    {
                                                        foreach (ShareMailinbox shtest in newsharedMailboxList)
                                                        {
                                                            // Indices 5 and 6 are ItemSubject and ItemArrival. A
                                                            // marker matches an entry when its arrival text
                                                            // equals Receivedtime and the subjects agree.
                                                            // Markers from earlier conversations are still
                                                            // present, so rows with the same subject and time
                                                            // can match again.
                                                            if (rss[6].ToString() == shtest.Receivedtime && rss[5].ToString() == shtest.MailSubject)
                                                            {
                                                                if (shtest.ObjectName.ToLower() == "sharedinbox" && rss[5].ToString() == shtest.MailSubject)
                                                                {
                                                                    drMessageResponse = dtMailResponse.NewRow();
                                                                    drMessageResponse["UserMailID"] = shtest.ObjectName.ToString();
                                                                    drMessageResponse["ConID"] = shtest.Conversationid.ToString();
                                                                    drMessageResponse["SubConID"] = shtest.shtconversationid.ToString();
                                                                    drMessageResponse["Subject"] = shtest.MailSubject;
                                                                    drMessageResponse["Sender"] = shtest.FromAddress;
                                                                    drMessageResponse["ArrivedOn"] = shtest.Receivedtime.ToString();
                                                                    drMessageResponse["ResponseTime"] = "SentIN";
                                                                    drMessageResponse["ItemID"] = shtest.emailitemid.ToString();
                                                                    shareArrival = Convert.ToDateTime(shtest.Receivedtime);
                                                                }
                                                                else if (rss[5].ToString() == shtest.MailSubject)
                                                                {
                                                                    drMessageResponse = dtMailResponse.NewRow();
                                                                    drMessageResponse["UserMailID"] = keyPairVal.Key;
                                                                    drMessageResponse["ConID"] = shtest.Conversationid.ToString();
                                                                    drMessageResponse["SubConID"] = shtest.shtconversationid.ToString();
                                                                    drMessageResponse["Subject"] = shtest.MailSubject;
                                                                    drMessageResponse["Sender"] = shtest.FromAddress;
                                                                    drMessageResponse["ArrivedOn"] = shtest.Receivedtime.ToString();
                                                                    // A sent entry's response time is its SentTime minus
                                                                    // the latest inbox arrival. Example: arrival at
                                                                    // 10:00 and reply at 12:30 give 02:30:00, stored as
                                                                    // '02:30:00 Hrs'. A gap over a day reads like
                                                                    // '1.02:30:00 Hrs'.
                                                                    TimeSpan ee = (Convert.ToDateTime(shtest.SentTime)) - (Convert.ToDateTime(shareArrival));

                                                                    ff = String.Format("{0} {1} {2} {3}", "Arrived:", shareArrival, "Replied:", shtest.SentTime);
                                                                    // Timedescription is a Dictionary, so a repeated
                                                                    // 'Arrived ... Replied ...' label throws here, and
                                                                    // the per-conversation catch ends CON3 processing of
                                                                    // this conversation.
                                                                    Timedescription.Add(ff, ee);

                                                                    drMessageResponse["ResponseTime"] = ee + " Hrs";
                                                                    drMessageResponse["ItemID"] = shtest.emailitemid.ToString();
                                                                }
                                                                dtMailResponse.Rows.Add(drMessageResponse);
                                                            }


                                                        }
                                                    }
                                                    // A summary row is written only when some
                                                    // shared-mailbox reply was found for this
                                                    // conversation.
                                                    if (TempOUtbox.Count != 0)
                                                    {
                                                        DataRow dtsharemailboxcol = dtCommInfo.NewRow();
                                                        dtsharemailboxcol["UserMailId"] = keyPairVal.Key;
                                                        dtsharemailboxcol["ConID"] = conVal.Id.UniqueId;
                                                        dtsharemailboxcol["SubConID"] = conVal.Id.UniqueId.Substring(conVal.Id.UniqueId.Length - 24, 24);

                                                        foreach (DataRow rr in dtCommItemID.Rows)
                                                        {
                                                            if (SharedSentitems.Count != 0)
                                                            {
                                                                // SharedSentitems is sorted again for each marker
                                                                // row. maxsentvalue is the earliest and minsentvalue
                                                                // the latest sent time.
                                                                SharedSentitems.Sort();
                                                                var maxsentvalue = SharedSentitems[0];
                                                                var minsentvalue = maxsentvalue;
                                                                minsentvalue = SharedSentitems[SharedSentitems.Count - 1];
                                                                // rr[5], rr[3], subject and the literals are all
                                                                // typed object here, so == compares references. A
                                                                // match needs the stored values to be the same
                                                                // string instances, not just equal text.
                                                                if (rr[5] == (object)subject && rr[3] == (object)"First Sent")
                                                                {

                                                                    dtsharemailboxcol["FirstResponse"] = maxsentvalue.ToString();
                                                                }
                                                                else if (rr[5] == (object)subject && rr[3] == (object)"Last Sent")
                                                                {
                                                                    dtsharemailboxcol["LastResponse"] = minsentvalue.ToString();
                                                                }
                                                            }
                                                            else
                                                            {
                                                                dtsharemailboxcol["FirstResponse"] = "None";
                                                                dtsharemailboxcol["LastResponse"] = "None";
                                                            }
                                                        }
                                                        List <TimeSpan> shareBoxarr = new List<TimeSpan>();
                                                        int intshareExceedTimeCount = 0;
                                                        // exceedVal must hold a number and a unit separated
                                                        // by a space, such as '2 hrs'. Without the space,
                                                        // Useraboveval[1] throws and this conversation ends
                                                        // through the per-conversation catch.
                                                        string[] Useraboveval = exceedVal.Split(' ');
                                                        string Timeless = Useraboveval[1];
                                                        // Counts responses below the threshold using a
                                                        // TimeSpan component, not the total: Minutes runs 0
                                                        // to 59 and Hours 0 to 23. Example: with '30 mins',
                                                        // 01:10:00 has Minutes 10 and is counted. With '2
                                                        // hrs', 1.01:00:00 has Hours 1 and is counted as
                                                        // well.
                                                        foreach (var keyshareVal in Timedescription)
                                                        {
                                                            shareBoxarr.Add(keyshareVal.Value);
                                                            try
                                                            {
                                                                // A threshold of "0" disables counting and resets
                                                                // exceedVal to "0", keeping its unit for later
                                                                // conversations.
                                                                if (Useraboveval[0] != "0")
                                                                {
                                                                    if (Timeless == "mins")
                                                                    {
                                                                        if (keyshareVal.Value.Minutes < Convert.ToInt64(Useraboveval[0]))
                                                                        {
                                                                            intshareExceedTimeCount = intshareExceedTimeCount + 1;
                                                                        }
                                                                    }
                                                                    else if (Timeless == "hrs")
                                                                    {
                                                                        if (keyshareVal.Value.Hours < Convert.ToInt64(Useraboveval[0]))
                                                                        {
                                                                            intshareExceedTimeCount = intshareExceedTimeCount + 1;
                                                                        }
                                                                    }
                                                                    else if (Timeless == "days")
                                                                    {
                                                                        if (keyshareVal.Value.Days < Convert.ToInt64(Useraboveval[0]))
                                                                        {
                                                                            intshareExceedTimeCount = intshareExceedTimeCount + 1;
                                                                        }
                                                                    }
                                                                    else if (Timeless == "weeks")
                                                                    {
                                                                        // Weeks compare the Days component with the
                                                                        // threshold times seven. Convert.ToInt16 accepts at
                                                                        // most 32767.
                                                                        int weekcovert = (Convert.ToInt16(Useraboveval[0]) * 7);
                                                                        if (keyshareVal.Value.Days < weekcovert)
                                                                        {
                                                                            intshareExceedTimeCount = intshareExceedTimeCount + 1;
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    exceedVal = "0 " + Timeless;
                                                                }
                                                            }
                                                            catch
                                                            {
                                                            }

                                                          
                                                        }
                                                        // The count is keyed by the 24-character short id.
                                                        // The same id appearing twice replaces the earlier count.
                                                        Valuestore.sharemailboxexceedtimecount[conVal.Id.UniqueId.Substring(conVal.Id.UniqueId.Length - 24, 24)] = intshareExceedTimeCount;
                                                        // After sorting, an entry equal to the largest value
                                                        // fills the top-most fields; otherwise an entry
                                                        // equal to the smallest fills the least fields. With
                                                        // one entry only the top-most fields are set, and on
                                                        // ties the last matching entry wins.
                                                        foreach (var keyshareVal in Timedescription)
                                                        {
                                                            if (shareBoxarr.Count != 0)
                                                            {
                                                                shareBoxarr.Sort();
                                                                var mintime = shareBoxarr[0];
                                                                if (shareBoxarr[shareBoxarr.Count - 1] == keyshareVal.Value)
                                                                {
                                                                    dtsharemailboxcol["PeriodOfTopMost"] = keyshareVal.Key;
                                                                    dtsharemailboxcol["TopmostResponseTime"] = keyshareVal.Value + " Hrs";

                                                                }
                                                                else if (mintime == keyshareVal.Value)
                                                                {
                                                                    dtsharemailboxcol["PeriodOfLeastResponse"] = keyshareVal.Key;
                                                                    dtsharemailboxcol["LeastResponseTime"] = keyshareVal.Value + " Hrs";
                                                                }
                                                            }
                                                            else
                                                            {
                                                                dtsharemailboxcol["PeriodOfTopMost"] = "None";
                                                                dtsharemailboxcol["TopmostResponseTime"] = "None";
                                                            }

                                                        }
                                                        List<DateTime> sentitems = new List<DateTime>();
                                                        foreach (ShareMailinbox val in TempOUtbox)
                                                        {
                                                            sentitems.Add(Convert.ToDateTime(val.SentTime));
                                                        }
                                                        // The lifetime spans the earliest to the latest time
                                                        // among this conversation's entries that carry its
                                                        // subject. Inbox entries contribute their received
                                                        // time and replies their sent time. The TimeSpan is
                                                        // stored as text in the string column.
                                                        List<DateTime> orginaltime = new List<DateTime>();
                                                        foreach (ShareMailinbox val in newsharedMailboxList)
                                                        {
                                                            if (val.MailSubject == subject)
                                                            {
                                                                if (val.ObjectName.ToLower() == "sharedinbox")
                                                                {
                                                                    orginaltime.Add(Convert.ToDateTime(val.Receivedtime));
                                                                }
                                                                else
                                                                {
                                                                orginaltime.Add(Convert.ToDateTime(val.SentTime));
                                                                }
                                                            }
                                                        }
                                                        if (orginaltime.Count != 0)
                                                        {
                                                            orginaltime.Sort();
                                                            var min = orginaltime[0];
                                                            TimeSpan tmm = orginaltime[orginaltime.Count - 1] - min;
                                                            dtsharemailboxcol["LifeOfConversation"] = tmm;
                                                        }
                                                        // Unlike the non-CON3 path, this summary row is
                                                        // added without any date-filter check.
                                                        dtCommInfo.Rows.Add(dtsharemailboxcol);

                                                    }

                                                }
                                            }
                                        }
                                     }
                                    else
                                    {
                                        // The break leaves only this mailbox's conversation loop,
                                        // and the rows gathered so far are still stored. Later
                                        // mailboxes still start, and each stops at its first
                                        // qualifying conversation while isProcessEnded stays true.
                                        break;
                                    }
                                }
                                else
                                {
                                    // Conversations that skip the main path get a 'First Arrived'
                                    // marker and a 'Nil' row when three conditions hold. Their
                                    // last delivery must fall in range or the filter must be
                                    // open-ended, a recipient must be the selected object or
                                    // mailbox, and no earlier path may have kept the same id.
                                    string subconvId = null;
                                    int stringIndex = conVal.Id.UniqueId.Length - 23;
                                    subconvId = conVal.Id.UniqueId.Substring(stringIndex).Trim();
                                    if (conVal.LastDeliveryTime >= dtmStartDate && conVal.LastDeliveryTime <= dtmEndDate || (lstProperty[0].FieldValue.ToLower() == "on or after" || lstProperty[0].FieldValue.ToLower() == "on or before"))
                                    {
                                        if (conVal.UniqueRecipients.Contains(strSelectedObject) || conVal.UniqueRecipients.Contains(strMailbox))
                                        {
                                            // Contains on each kept id is a substring test, so any
                                            // kept id that contains this id also blocks it.
                                            if (!stateList.Any(x => x.Contains(conVal.Id.UniqueId)))
                                            {
                                                DataRow drFinMsg = dtCommItemID.NewRow();
                                                drFinMsg.SetField("ConId", conVal.Id.UniqueId);
                                                drFinMsg.SetField("SubConID", subconvId);
                                                drFinMsg.SetField("ItemName", "First Arrived");
                                                // The first item id and the first unique sender
                                                // stand for the whole conversation. ItemArrival and
                                                // ArrivedOn both use LastDeliveryTime.
                                                drFinMsg.SetField("ItemID", conVal.ItemIds.First());
                                                drFinMsg.SetField("ItemSubject", conVal.Topic);
                                                drFinMsg.SetField("ItemArrival", conVal.LastDeliveryTime);
                                                dtCommItemID.Rows.Add(drFinMsg);
                                                DataRow drMessageResponse = dtMailResponse.NewRow();
                                                drMessageResponse.SetField("ConID", conVal.Id.UniqueId);
                                                drMessageResponse.SetField("SubConID", subconvId);
                                                drMessageResponse.SetField("Subject", conVal.Topic);
                                                drMessageResponse.SetField("Sender", conVal.UniqueSenders.First());
                                                drMessageResponse.SetField("ArrivedOn", conVal.LastDeliveryTime);
                                                drMessageResponse.SetField("ResponseTime", "Nil");
                                                drMessageResponse.SetField("ItemID", conVal.ItemIds.First());
                                                dtMailResponse.Rows.Add(drMessageResponse);
                                            }
                                        }
                                    }
                                }

                            }
                            catch (Exception exSubConversation)
                            {
                                // A failure in one conversation is logged, and the loop continues
                                // with the next conversation.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateConversation - III", exSubConversation.Message);
                            }

                        }
                    }
                    catch(Exception ex)
                    {
                        // Failures outside a single conversation, such as in FindConversation, end
                        // this mailbox's reading, but its tables are still stored below if they
                        // hold rows.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateConversation - IV", ex.Message);
                    }
                    // Only mailboxes with at least one response row are stored. The summary and
                    // marker tables go into the same DataSet, while dtFinalRecord is not added.
                    if (dtMailResponse.Rows.Count != 0)
                    {
                        isSucessFull = true;
                        DataSet dSet = new DataSet();
                        dSet.Tables.Add(dtMailResponse);
                        dSet.Tables.Add(dtCommInfo);
                        dSet.Tables.Add(dtCommItemID);
                        try
                        {
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                           (Action)(() =>
                           {
                               objStatusUpdater.OnProcessStatusUpdate("Storing Records into Database");
                           }));
                        }
                        catch (Exception exSetStatus)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateConversation", exSetStatus.Message);
                        }
                        // RecordDatabaseStorage is called once per mailbox, so a run over several
                        // mailboxes stores several DataSets.
                        RecordDatabaseStorage(dSet);
                    }

                }

                // One mailbox with stored rows is enough to load the viewer; otherwise
                // DataNotAvailable runs.
                if (isSucessFull)
                {
                    LoadConversation(UserName, Password);
                }
                else
                {
                    DataNotAvailable();
                }

                isSucessFull = false;
            }
            catch (Exception exGen)
            {
                // Errors before or after the mailbox loop, such as in parsing the selection or the
                // date filter, end the run without calling either LoadConversation or
                // DataNotAvailable.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateConversation - V", exGen.Message);
            }
        }
    }
}
