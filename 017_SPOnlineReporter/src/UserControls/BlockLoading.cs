using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SPOnlineReporter.UserControls
{
    /// <summary>
    /// One block of the Loading spinner: Loading.xaml places eighteen of them on an 80 x 80 canvas,
    /// each turned about the canvas centre (RenderTransformOrigin 0.5,5 of an 8 pixel block).
    /// </summary>
    public class BlockLoading : UserControl
    {
        public BlockLoading()
        {
            Content = new Rectangle { Width = 8, Height = 8, Fill = Brushes.SteelBlue };
        }
    }
}
