using System;
using System.Data;
using System.Text;

namespace Mail_Analytics
{
    /// <summary>
    /// The shared members of FrmOutputDisplay: the growth report's type, the attachment
    /// filter of the report's query, and the hour and day-of-week tests of the traffic
    /// summary.
    /// </summary>
    public partial class FrmOutputDisplay
    {
        // The growth report's kind, as the [Type] column of its table holds it ("user", "mailbox", ...).
        string StrReportType = string.Empty;

        // The attachment conditions added to the report's query (GetAttachmentQuery).
        StringBuilder attachmentQuery = new StringBuilder();

        static bool isTrueForTime(int hour, DataRow row)
        {
            return Convert.ToDateTime(row["Received Date"]).Hour == hour;
        }

        static bool isTrueForDay(string day, DataRow row)
        {
            return Convert.ToDateTime(row["Received Date"]).DayOfWeek.ToString() == day;
        }
    }
}
