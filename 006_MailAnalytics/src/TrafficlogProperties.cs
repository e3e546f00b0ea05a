using System;

namespace Mail_Analytics
{
    /// <summary>
    /// One row of the traffic-log summary grid: a mailbox and how many mails it sent or received;
    /// MailType (inbound or outbound) is set for the Total report only.
    /// </summary>
    public class SummaryProperties
    {
        public string MailboxName { get; set; }
        public string MailboxAddress { get; set; }
        public int MailCount { get; set; }
        public string MailType { get; set; }
    }

    /// <summary>
    /// One message of the traffic-log detail grid, for the mailbox it was found for.
    /// </summary>
    public class DetailedProperties
    {
        public string MailboxName { get; set; }
        public string MailboxAddress { get; set; }
        public string FromIP { get; set; }
        public string ToIP { get; set; }
        public DateTime ReceivedDate { get; set; }
        public string RecipientAddress { get; set; }
        public string SenderAddress { get; set; }
        public string Size { get; set; }
        public string Status { get; set; }
        public string Subject { get; set; }
        public string MailType { get; set; }
    }
}
