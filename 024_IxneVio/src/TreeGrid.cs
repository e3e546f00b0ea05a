/*
 * Holds two WPF value converters keyed on a row's change status string. NameToBrushConverter
 * reduces any value to one of three status labels. AmountToCellStyleConverter gives Added and
 * Deleted rows fixed tint brushes, and alternates other rows between WhiteSmoke and Transparent.
 * Both are one-way.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace IxneVio
{
    public class NameToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value as string)
            {
                case "Added":
                    return "Added";
                case "Deleted":
                    return "Deleted";
                default:
                    // Null, "Modified" and any other value all map to "Modified".
                    return "Modified";
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; a two-way binding that writes back throws.
            throw new NotSupportedException();
        }
    }
    public class AmountToCellStyleConverter : IValueConverter
    {
        /// <summary>
        /// Flips on every call for a value that is neither Added nor Deleted, so the first such
        /// call returns Transparent and the next WhiteSmoke. The stripe therefore follows the order
        /// of calls across all bindings that share this instance.
        /// </summary>
        private bool isColor;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value makes the cast throw; null passes and falls through to the
            // alternating brushes.
            switch ((string)value)
            {
                case "Added":
                    var converterr = new System.Windows.Media.BrushConverter();
                    return (Brush)converterr.ConvertFrom("#FFCAF2E6");
                case "Deleted":
                    var converter = new System.Windows.Media.BrushConverter();
                    return (Brush)converter.ConvertFrom("#FFF7C5C5");
            }
            if (isColor)
            {
                isColor=false;
                return Brushes.WhiteSmoke;
            }
            else
            {
                isColor = true;
                return Brushes.Transparent;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
