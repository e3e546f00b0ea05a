using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace IxneVio.UserControls
{
    /// <summary>
    /// The close mark of a favourite in MainUI's favourites lists (shown while the mouse is over the
    /// favourite): a click takes the favourite out of its list, which MainUI saves when it closes.
    /// </summary>
    public class favouriteclose : UserControl
    {
        public favouriteclose(Window owner)
        {
            Button close = new Button { Width = 14, Height = 14, Background = Brushes.Transparent, BorderThickness = new Thickness(0), Padding = new Thickness(0), ToolTip = "Remove from favorites" };
            close.Content = new Path { Width = 7, Stretch = Stretch.Uniform, Fill = Brushes.DarkRed, Data = Geometry.Parse("M 0,1 L 1,0 L 4,3 L 7,0 L 8,1 L 5,4 L 8,7 L 7,8 L 4,5 L 1,8 L 0,7 L 3,4 Z") };
            close.Click += (sender, e) =>
            {
                DependencyObject item = this;
                while (item != null && !(item is ListBoxItem))
                {
                    item = VisualTreeHelper.GetParent(item) ?? LogicalTreeHelper.GetParent(item);
                }
                ListBox list = item == null ? null : ItemsControl.ItemsControlFromItemContainer(item) as ListBox;
                if (list != null)
                {
                    list.Items.Remove(list.ItemContainerGenerator.ItemFromContainer(item));
                }
            };
            Content = close;
        }
    }
}
