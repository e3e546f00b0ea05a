/*
 * Supplies two one-way WPF value converters: one picks a brush for a group header in a grouped
 * list, the other turns a date into a relative label such as "Today" or "Last week", and also
 * offers a comparison that sorts dates bucket by bucket. The brush converter acts only on a group
 * whose parent was grouped by a property named Category, and every other case keeps the
 * transparent brush. Both ConvertBack methods throw, so bindings must not write values back.
 */
using System;
using System.Text;
using System.Windows.Data;
using System.Windows.Media;

namespace IxneVio
{
    public class ColorBlockConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object element, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Brush brush = Brushes.Transparent;
            System.Windows.Data.CollectionViewGroup group = (System.Windows.Data.CollectionViewGroup)element;
            if (group == null)
            {
                return brush;
            }
            // Parent and GroupBy are non-public instance properties, so they are read by
            // reflection; if either one is not found, the transparent default is returned instead
            // of throwing.
            var parentProp = group.GetType().GetProperty("Parent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (parentProp == null)
            {
                return brush;
            }
            System.Windows.Data.CollectionViewGroup pgroup = (System.Windows.Data.CollectionViewGroup)parentProp.GetValue(group, null);
            var gbycProp = pgroup.GetType().GetProperty("GroupBy", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (gbycProp == null)
            {
                return brush;
            }
            var gby = (System.Windows.Data.PropertyGroupDescription)gbycProp.GetValue(pgroup, null);
            if (!string.Equals(gby.PropertyName, "Category", StringComparison.InvariantCultureIgnoreCase))
            {
                return brush;
            }

            string groupName = group.Name as string;
            string black_color = string.Empty,light_black_color = string.Empty;
            // A parameter of "1" selects the first colour string, and any other value, including a
            // null parameter, selects the second; a colour is parsed only when its string is
            // non-empty.
            if (string.Equals(((string)parameter), "1", StringComparison.InvariantCultureIgnoreCase))
            {
                if (!string.IsNullOrEmpty(black_color))
                {
                    brush = (new System.Windows.Media.BrushConverter().ConvertFromString(black_color)) as System.Windows.Media.Brush;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(light_black_color))
                {
                    brush = (new System.Windows.Media.BrushConverter().ConvertFromString(light_black_color)) as System.Windows.Media.Brush;
                }
            }

            return brush;
        }

        public object ConvertBack(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }

    public class RelativeDateValueConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value's text is parsed with the current culture, not the culture argument,
            // so it must be in a format DateTime.Parse accepts.
            var date = DateTime.Parse(value.ToString());
            return RelativeDateValueConverter.Convert(date);
        }

        public static string Convert(DateTime v)
        {
            var now = DateTime.Today;
            var given = v.Date;
            TimeSpan span = now - given;
            if (span.Days == 0) return "Today";
            if (span.Days == 1) return "Yesterday";

            // Gives the number of days since Sunday, because DayOfWeek numbers Sunday as 0. On a
            // Wednesday (3), a date 2 days back yields "Monday", while a date 3 to 9 days back
            // yields "Last week".
            DayOfWeek dayoffset = (DayOfWeek)(now.DayOfWeek - System.DayOfWeek.Sunday);
            if (span.Days < (int)dayoffset) return v.DayOfWeek.ToString();
            if (span.Days < 7 + (int)dayoffset) return "Last week";

            //last month
            var lastmonth = DateTime.Today.AddMonths(-1);
            // AddMonths moves January back to December of the previous year, which is why the year
            // is compared as well.
            if (v.Year == lastmonth.Year && v.Month == lastmonth.Month) return "Last month";

            return "Older";
        }

        /// <summary>
        /// Dates with the same label, both before or both from the start of last month, compare
        /// equal so they sort as one bucket; otherwise they are ordered chronologically.
        /// </summary>
        public static int Compare(DateTime a, DateTime b)
        {
            var aa = Convert(a);
            var bb = Convert(b);

            if (aa == bb)
            {
                // Gives the first day of the previous month: on any day of month 3, this is day 1
                // of month 2.
                var lastMonthStart = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);
                if ((a.Date < lastMonthStart) == (b.Date < lastMonthStart))
                    return 0;
            }
            // Dates with different labels, or with one date on each side of that start, fall back
            // to plain chronological order.
            return a.CompareTo(b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
