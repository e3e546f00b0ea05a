// Stand-in for the WPF Toolkit's charting controls (System.Windows.Controls.DataVisualization.Charting):
// WPF doesn't run here, so these only compile, as the WPF controls that the parts' code and XAML name
// (chart, series, axes, data points), with the members they set. Nothing is drawn.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace System.Windows.Controls.DataVisualization.Charting
{
    public interface ISeries
    {
        ObservableCollection<object> LegendItems { get; }
    }

    public interface IAxis
    {
        AxisOrientation Orientation { get; set; }
    }

    public enum AxisOrientation
    {
        None,
        X,
        Y
    }

    public enum AxisLocation
    {
        Auto,
        Left,
        Top,
        Right,
        Bottom
    }

    public enum AnimationSequence
    {
        Simultaneous,
        FirstToLast,
        LastToFirst
    }

    public class Chart : Control
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(Chart));

        public Collection<ISeries> Series { get; } = new Collection<ISeries>();

        public Collection<IAxis> Axes { get; } = new Collection<IAxis>();

        public object Title
        {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public Style TitleStyle { get; set; }
    }

    public abstract class Series : Control, ISeries
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(Series));

        public object Title
        {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public ObservableCollection<object> LegendItems { get; } = new ObservableCollection<object>();
    }

    public abstract class DataPointSeries : Series
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(DataPointSeries));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public Binding DependentValueBinding { get; set; }

        public Binding IndependentValueBinding { get; set; }

        public Style DataPointStyle { get; set; }

        public Style LegendItemStyle { get; set; }

        public AnimationSequence AnimationSequence { get; set; }
    }

    public class ColumnSeries : DataPointSeries
    {
    }

    public class BarSeries : ColumnSeries
    {
    }

    public class LineSeries : DataPointSeries
    {
    }

    public class PieSeries : DataPointSeries
    {
    }

    /// <summary>
    /// A series drawn from several SeriesDefinitions (stacked bars and columns).
    /// </summary>
    public abstract class DefinitionSeries : Control, ISeries
    {
        public Collection<SeriesDefinition> SeriesDefinitions { get; } = new Collection<SeriesDefinition>();

        public ObservableCollection<object> LegendItems { get; } = new ObservableCollection<object>();
    }

    public class StackedBarSeries : DefinitionSeries
    {
    }

    public class StackedColumnSeries : DefinitionSeries
    {
    }

    public class SeriesDefinition : FrameworkElement
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(SeriesDefinition));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object Title { get; set; }

        public Binding DependentValueBinding { get; set; }

        public Binding IndependentValueBinding { get; set; }
    }

    public abstract class Axis : Control, IAxis
    {
        public AxisOrientation Orientation { get; set; }

        public AxisLocation Location { get; set; }
    }

    public abstract class DisplayAxis : Axis
    {
        public object Title { get; set; }

        public Style TitleStyle { get; set; }

        public Style AxisLabelStyle { get; set; }

        public bool ShowGridLines { get; set; }
    }

    public class CategoryAxis : DisplayAxis
    {
    }

    public class LinearAxis : DisplayAxis
    {
        /// <summary>
        /// Distance between ticks for the size given; one here, as nothing is laid out.
        /// </summary>
        protected virtual double CalculateActualInterval(Size availableSize)
        {
            return 1;
        }
    }

    public class AxisLabel : Control
    {
    }

    public class DataPoint : Control
    {
    }

    public class ColumnDataPoint : DataPoint
    {
    }

    public class LineDataPoint : DataPoint
    {
    }
}
