/*
 * A multi-binding converter that multiplies together every bound value that is a boxed double and
 * skips all others, returning 1 when there are none. Converting back always throws, so bindings
 * that use it must be one-way.
 */
using System;
using System.Windows.Data;

namespace Mail_Analytics
{
    //https://social.msdn.microsoft.com/Forums/vstudio/en-US/7a9208e4-d51b-4889-9fcc-b0e091736316/facing-exception-error?forum=wpf
    /// <summary>
    /// Custom class to multiply the double values passed in
    /// </summary>
    public class MultiplyConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Starts at 1, the multiplication identity.
            double d = 1;
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] is double)
                {
                    d *= (double)values[i];
                }
            }

            return d;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("Not implemented");
        }
    }
}
