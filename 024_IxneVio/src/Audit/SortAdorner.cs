using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace IxneVio.Audit
{
    /// <summary>
    /// The sort arrow drawn on a list view column header, pointing the way the column is sorted.
    /// </summary>
    public class SortAdorner : Adorner
    {
        private static readonly Geometry ascGeometry = Geometry.Parse("M 0 4 L 3.5 0 L 7 4 Z");
        private static readonly Geometry descGeometry = Geometry.Parse("M 0 0 L 3.5 4 L 7 0 Z");

        public ListSortDirection Direction { get; private set; }

        public SortAdorner(UIElement element, ListSortDirection dir) : base(element)
        {
            Direction = dir;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (AdornedElement.RenderSize.Width < 20)
                return;
            TranslateTransform transform = new TranslateTransform(AdornedElement.RenderSize.Width - 15, (AdornedElement.RenderSize.Height - 5) / 2);
            drawingContext.PushTransform(transform);
            drawingContext.DrawGeometry(Brushes.Black, null, Direction == ListSortDirection.Ascending ? ascGeometry : descGeometry);
            drawingContext.Pop();
        }
    }
}
