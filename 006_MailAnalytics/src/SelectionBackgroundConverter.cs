/*
 * A binding converter that returns the application-level ThemeBrush resource for any non-null
 * value and a transparent brush for null, so a bound selection drives a background color.
 * Converting back always returns null.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Mail_Analytics
{
    public class SelectionBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var isSelected = value != null;
            if (!isSelected)
                return Brushes.Transparent;

            // Returns the ThemeBrush resource, and throws if it is not a
            // SolidColorBrush.
            return ((SolidColorBrush)Application.Current.Resources["ThemeBrush"]);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
