/*
 * WPF binding converter that shows only the text before the first space of a value. It converts
 * one way only, since ConvertBack throws NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ReportEmailExport
{
    internal class FirstWordConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value.ToString().Length > 0)
            {
                string account = value.ToString();
                // Example: 'Sales Report' gives 'Sales'. A value with no space comes back whole,
                // and null or empty text gives an empty string.
                int index = account.IndexOf(" ");
                if (index < 0)
                {
                    return account;
                }
                return account.Substring(0, index);
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
