using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mail_Analytics;
using MailSuite.Support;
using Xunit;

namespace Tests.MailAnalytics
{
    // The report filter's date ranges, as the report dialogs keep them (AnalyticsDataCollection:
    // the range as text, and its first and last moments): weeks run Sunday to Saturday, a range
    // ends at the last second of its last day, and this month ends today except for the resource
    // mailbox reports, whose meetings run to the month's end.
    [Collection("ErrorLog")]
    public class DateRangeTests
    {
        static DateTime[] Bounds(string range)
        {
            KeyValuePair<string, string[]> dates = AnalyticsDataCollection.GetRequiredDate(range).Single();
            return new[] { Convert.ToDateTime(dates.Key, CultureInfo.CurrentCulture), Convert.ToDateTime(dates.Value[0], CultureInfo.CurrentCulture) };
        }

        [Fact]
        public void RangesCoverWholeDaysAndWeeksRunSundayToSaturday()
        {
            string category = Valuestore.ReportCategory;
            try
            {
                DateTime today = DateTime.Today;
                Assert.Equal(new[] { today.AddDays(-6), today.AddDays(1).AddSeconds(-1) }, Bounds("Last 7 days"));

                DateTime sunday = today.AddDays(-(int)today.DayOfWeek);
                Assert.Equal(new[] { sunday.AddDays(-7), sunday.AddSeconds(-1) }, Bounds("Last week"));

                DateTime first = new DateTime(today.Year, today.Month, 1);
                Assert.Equal(new[] { first.AddMonths(-1), first.AddSeconds(-1) }, Bounds("Last month"));

                Valuestore.ReportCategory = "lstMailVolumeReport";
                Assert.Equal(string.Format("{0} to {1}", first.ToString("MM/dd/yyyy HH:mm:ss"), today.ToString("MM/dd/yyyy HH:mm:ss")), AnalyticsDataCollection.GetDateRange("This month"));
                Valuestore.ReportCategory = "lstResourceMailbox";
                Assert.Equal(string.Format("{0} to {1}", first.ToString("MM/dd/yyyy HH:mm:ss"), first.AddMonths(1).AddDays(-1).ToString("MM/dd/yyyy HH:mm:ss")), AnalyticsDataCollection.GetDateRange("This month"));
            }
            finally
            {
                Valuestore.ReportCategory = category;
            }
        }
    }
}
