using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Mail_Analytics
{
    public class RelativeDateValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parses the value's string form with the current culture, so a null value throws
            // before parsing.
            DateTime dt = DateTime.Parse(value.ToString());
            return Convert(dt);
        }

        /// <summary>
        /// Returns a relative date string from a datetime value.
        /// </summary>
        public static string Convert(DateTime v)
        {
            // Time of day is dropped so that every difference below counts whole calendar days.
            DateTime dt = v.Date;

            DateTime now = DateTime.Today;
            // A date after today gives a negative span, so every check below passes it except the
            // month test.
            TimeSpan d = now - dt;

            // Get the start of last month
            DateTime lastMonth = now.AddMonths(-1);

            // Within the last 24 hours
            if (d.Days == 0) return "Today";

            // Compare the date portions - Older than 24 hours but less than 48 gets this
            if (d.Days == 1) return "Yesterday";

            // We are still in the current week and the date is within the last week
            if ((d.Days < (int)now.DayOfWeek)) return dt.DayOfWeek.ToString();

            // Last week but only with dates less than 7 days ago
            if (d.Days < 7 + (int)now.DayOfWeek) return "Last week";

            // Last month but we have to compare the year and month together to be sure
            if (dt.Year == lastMonth.Year && dt.Month == lastMonth.Month) return "Last month";

            // Otherwise it's just an older date.
            return "Older";
        }

        /// <summary>
        /// Treats two dates as equal when they get the same relative label, so their order within a
        /// label is kept as equal.
        /// </summary>
        public static int Compare(DateTime a, DateTime b)
        {
            if(Convert(a) != Convert(b)){
                return a.CompareTo(b);
            }
            else
            {
                return 0;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
