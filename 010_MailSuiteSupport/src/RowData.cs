/*
 * A plain row of settable properties: identity, user, operations and workload strings, two string
 * dates, a typed creation date, a result index and event details.
 */
using System;

namespace MailSuite.Support
{
    public class RowData
    {
        public string Identity { get; set; }

        public string UserId { get; set; }

        public string Operations { get; set; }

        public string Workload { get; set; }

        public string CurrentDate { get; set; }

        public string CollectedDate { get; set; }

        public DateTime CreationDate { get; set; }

        public int ResultIndex { get; set; }

        public string EventDetails { get; set; }
    }
}
