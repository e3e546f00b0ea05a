using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxneVio;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeReports
{
    partial class BounceMailReader
    {
        /// <summary>
        /// The row, folder, conversation and address selectors the queries of the report
        /// collectors pass as delegates.
        /// </summary>
        sealed class DelegateCache
        {
            public static readonly DelegateCache Instance = new DelegateCache();

            public bool IsFirstSenderObject(AllRecordAccord x) { return x.ObjName == "First Sender"; }
            public bool IsLastSenderObject(AllRecordAccord x) { return x.ObjName == "Last Sender"; }
            public bool ReturnFlag(bool x) { return x == true; }
            public bool ReturnFlagAlt(bool x) { return x == true; }
            public string GetHeaderKey(KeyValuePair<string, string[]> x) { return x.Key; }
            public bool IsNoteFolder(Folder x) { return x.FolderClass == "IPF.Note"; }
            public Folder ReturnFolder(Folder x) { return x; }
            public bool HasNdrItemClass(Conversation x) { return x.ItemClasses.First().Contains(".NDR"); }
            public string GetAddress(EmailAddress x) { return x.Address; }
            public string GetAddressValue(EmailAddress x) { return x.Address; }
            public string GetAddressText(EmailAddress x) { return x.Address; }
            public object GetBouncedDate(DataRow r) { return r.Field<object>("Bounced Date"); }
            public DateTime? GetDeletionDate(DataRow row) { return row.Field<DateTime?>("Deleted Date"); }
            public DateTime GetPasswordChangeDate(DataRow row) { return row.Field<DateTime>("Password Change Datetime"); }
        }

        /// <summary>
        /// Filter entries naming the first and last sender of a conversation, compared without case.
        /// </summary>
        sealed class NameFilter
        {
            public string FirstName;
            public string LastName;

            public bool MatchesFirstName(AllRecordAccord y) { return y.ObjValue.ToLower() == FirstName.ToLower(); }
            public bool MatchesLastName(AllRecordAccord y) { return y.ObjValue.ToLower() == LastName.ToLower(); }
        }

        /// <summary>
        /// Rows of the bounce table that belong to the conversation of the current message.
        /// </summary>
        sealed class ConversationFilter
        {
            public EmailMessage eMail;

            public bool MatchesConversationId(DataRow x) { return x.Field<string>("ConvID") == eMail.ConversationId.UniqueId; }
            public bool MatchesConversationIdAlt1(DataRow r) { return r.Field<string>("ConvID") == eMail.ConversationId.UniqueId; }
            public bool MatchesConversationIdAlt2(DataRow r) { return r.Field<string>("ConvID") == eMail.ConversationId.UniqueId; }
            public bool MatchesConversationIdAlt3(DataRow r) { return r.Field<string>("ConvID") == eMail.ConversationId.UniqueId; }
            public bool MatchesConversationIdAlt4(DataRow r) { return r.Field<string>("ConvID") == eMail.ConversationId.UniqueId; }
        }

        /// <summary>
        /// Items received inside the report's window, both ends included.
        /// </summary>
        sealed class DateRange
        {
            public DateTime StartTime;
            public DateTime EndTime;

            public bool IsReceivedWithinWindow(Item x) { return x.DateTimeReceived >= StartTime && x.DateTimeReceived <= EndTime; }
        }

        /// <summary>
        /// Users created on or after the cutoff; a user without a creation date is kept.
        /// </summary>
        sealed class CreatedDateFilter
        {
            public DateTime dtUserDefinedDate;

            public bool IsCreatedWithinRange(DataRow myRow) { return myRow.Field<DateTime?>("Created Date") >= dtUserDefinedDate || myRow.Field<DateTime?>("Created Date") == null; }
        }

        /// <summary>
        /// Groups created between the cutoff and now.
        /// </summary>
        sealed class CreatedDateFilter2
        {
            public DateTime dtUserDefinedDate;

            public bool IsCreatedWithinRange(DataRow myRow) { return myRow.Field<DateTime>("Created Date") >= dtUserDefinedDate && myRow.Field<DateTime>("Created Date") <= DateTime.Now; }
        }

        /// <summary>
        /// Users deleted on or after the cutoff.
        /// </summary>
        sealed class DeletedUserFilter
        {
            public DateTime dtUserDefinedDate;

            public bool IsDeletedWithinRange(DataRow myRow) { return myRow.Field<DateTime?>("Deleted Date") >= dtUserDefinedDate; }
        }

        /// <summary>
        /// Passwords changed between the cutoff and now.
        /// </summary>
        sealed class PasswordChangeDateFilter
        {
            public DateTime dtUserDefinedDate;

            public bool IsPasswordChangedWithinRange(DataRow myRow) { return myRow.Field<DateTime>("Password Change Datetime") >= dtUserDefinedDate && myRow.Field<DateTime>("Password Change Datetime") <= DateTime.Now; }
        }
    }
}
