using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
namespace IxneVio
{
    public class DateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // The value must be a boxed bool. Null or any other type throws on the cast. False
            // gives blue and true gives white.
            if (!(bool)value)
                return Brushes.Blue;
            else
                return Brushes.White;

        }


        /// <summary>
        /// Returns the brush unchanged, not a bool.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
