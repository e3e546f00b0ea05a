using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;


namespace IxneVio
{
    public class StringToVisibilityConverter : IValueConverter
    {

        public object Convert(
          object value,
          Type targetType,
          object parameter,
          CultureInfo culture)
        {

            // Visible only for the exact text "Data not Collected", with case counting. A null or
            // any other string collapses the element, and a non-string value throws on the cast.
            if (((string)value) == "Data not Collected")
                return Visibility.Visible;
            else
                return Visibility.Collapsed;
        }

        public object ConvertBack(
          object value,
          Type targetType,
          object parameter,
          CultureInfo culture)
        {
            // One-way only. A two-way binding that writes back will throw.
            throw new NotSupportedException();
        }
    }
}
