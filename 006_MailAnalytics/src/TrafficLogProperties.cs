using System;

namespace Mail_Analytics
{
    /// <summary>One mailbox's mail count in the traffic-log summary grid (by mail type for the total report).</summary>
    public class SummaryProperties
    {
        public string MailboxName { get; set; }
        public string MailboxAddress { get; set; }
        public int MailCount { get; set; }
        public string MailType { get; set; }
    }

    /// <summary>One message of a mailbox's traffic log (a TrafficData_1 row) in the detail grid.</summary>
    public class DetailedProperties
    {
        public string MailboxName { get; set; }
        public string MailboxAddress { get; set; }
        public DateTime ReceivedDate { get; set; }
        public string SenderAddress { get; set; }
        public string RecipientAddress { get; set; }
        public string Subject { get; set; }
        public string Status { get; set; }
        public string ToIP { get; set; }
        public string FromIP { get; set; }
        public string Size { get; set; }
        public string MailType { get; set; }
    }
}
