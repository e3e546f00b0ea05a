/*
 * Holds static fields shared through the MainUI partial class, and a one-way converter that turns
 * a ContentPresenter's rendered size into a tab outline. The outline is an open PathGeometry: a
 * rounded left corner, a flat bottom edge and a sloping right side.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Net.Mail;
using System.DirectoryServices;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net.NetworkInformation;


namespace IxneVio
{
    public partial class MainUI : Window, IActions
    {
        /// <summary>
        /// Defaults to 0 until assigned.
        /// </summary>
        public static int InactiveDays ;
        public static bool ReportSelected = true;
        public static List<ListBoxItem> lstItemCollection = new List<ListBoxItem>();
        /// <summary>
        /// Eight flags that all start false.
        /// </summary>
        public static bool chkEmptyStatus1 = false;
        public static bool chkEmptyStatus2 = false;
        public static bool chkEmptyStatus3 = false;
        public static bool chkEmptyStatus4 = false;
        public static bool chkEmptyStatus5 = false;
        public static bool chkEmptyStatus6 = false;
        public static bool chkEmptyStatus7 = false;
        public static bool chkEmptyStatus8 = false;
    }

    public class ContentToPathConverter : System.Windows.Data.IValueConverter
    {



        public object Convert(object value, Type targetType
                              , object parameter, System.Globalization.CultureInfo culture)
        {
            System.Windows.Media.PathSegmentCollection segs = new
            System.Windows.Media.PathSegmentCollection(4);
            // A value that is not a ContentPresenter throws InvalidCastException here.
            ContentPresenter presenter = (ContentPresenter)value;

            // Both sizes have a floor of 10. For example, a presenter 20 high gives tabHeight 28,
            // while one 8 high gives 10.
            double tabHeight = (presenter.ActualHeight > 10) ?
            1.4 * presenter.ActualHeight : 10.0;
            double tabWidth = (presenter.ActualWidth > 10) ?
            1.0 * presenter.ActualWidth : 10.0;

            segs.Add(new System.Windows.Media.LineSegment(new Point(
            1.0, 0.7 * tabHeight), true));
            // This curve rounds the lower-left corner from (1, 0.7h) to (0.3h, h).
            segs.Add(new System.Windows.Media.BezierSegment(
            new Point(1.0, 0.9 * tabHeight),
            new Point(0.1 * tabHeight, 1.0 * tabHeight),
            new Point(0.3 * tabHeight, 1.0 * tabHeight), true));
            segs.Add(new System.Windows.Media.LineSegment(
            new Point(tabWidth, 1.0 * tabHeight), true));
            // The right side rises back to y 0 past the content. With width 50 and height 28, it
            // ends at (86.4, 0).
            segs.Add(new System.Windows.Media.BezierSegment(
            new Point(tabWidth + 0.6 * tabHeight, 1.0 * tabHeight),
            new Point(tabWidth + 1.0 * tabHeight, 0.0),
            new Point(tabWidth + tabHeight * 1.3, 0.0), true));
            // The figure starts at (1,0) and is left open, so there is no top edge back to the
            // start.
            System.Windows.Media.PathFigure figure = new
            System.Windows.Media.PathFigure(new Point(1, 0), segs, false);
            System.Windows.Media.PathGeometry geometry = new System.Windows.Media.PathGeometry();
            geometry.Figures.Add(figure);
            return geometry;
        }

        public object ConvertBack(object value, Type targetType
                                  , object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter only works one way, so binding back throws.
            throw new NotSupportedException();
        }
    }
}
