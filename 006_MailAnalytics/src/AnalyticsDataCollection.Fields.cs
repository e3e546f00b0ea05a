using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using Microsoft.Exchange.WebServices.Data;

namespace Mail_Analytics
{
    /// <summary>
    /// The shared members of AnalyticsDataCollection: the working table and its name, the
    /// report-database connections, and the time-bucket tests of the volume-by-time reports.
    /// </summary>
    public partial class AnalyticsDataCollection
    {
        // The rows of the report being collected, and the name of its table in the report database.
        private DataTable reportTable;
        private string reportTableName = string.Empty;

        // The report-database connections, as Common.OpenSQLConnection opens them.
        private SqlConnection reportSqlConnection;
        private OleDbConnection reportOleDbConnection;
        private SQLiteConnection reportSqliteConnection;

        // Set when the non-working-hours collection found nothing to show.
        private bool nonWorkingHoursEmpty;

        /// <summary>"H1".."H24" to the hour column of the volume-by-hour table: "00:00 to 00:59".."23:00 to 23:59".</summary>
        private static string UpdateColoumInDatatable(string hourColumn)
        {
            int hour = int.Parse(hourColumn.Substring(1)) - 1;
            return string.Format("{0:00}:00 to {0:00}:59", hour);
        }

        private static bool CheckHour(Item item, DateTime startDate, DateTime endDate, int hour)
        {
            DateTime received = item.DateTimeReceived;
            return received.Date >= startDate.Date && received.Date <= endDate.Date && received.Hour == hour;
        }

        private static bool CheckDay(Item item, DateTime day)
        {
            return item.DateTimeReceived.Date == day.Date;
        }

        private static bool CheckWeek(Item item, DateTime weekStart, DateTime weekEnd)
        {
            DateTime received = item.DateTimeReceived;
            return received >= weekStart && received <= weekEnd;
        }

        private static bool CheckDayOfWeek(Item item, string day)
        {
            return item.DateTimeReceived.DayOfWeek.ToString() == day;
        }
    }
}
