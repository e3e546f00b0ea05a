/*
 * Builds a small dark-red close button for a tab header. Clicking it finds the enclosing TabItem
 * with FindVisualParent and passes it to the IActions supplied to the constructor, which does the
 * closing.
 */
using System.Windows.Controls;
using SPOnlineReporter;

namespace IxneVio.UserControls
{
    /// <summary>
    /// Interaction logic for closebutton.xaml
    /// </summary>
    public partial class closebutton : UserControl
    {
        private IActions _action;
        public closebutton(IActions action)
        {
            InitializeComponent();
            CLOSE_IMAGE.Width = 7;
            CLOSE_IMAGE.Fill = System.Windows.Media.Brushes.DarkRed;
            btnClose.Width = 14;
            btnClose.Height = 14;
            _action = action;
        }

        private void btnClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var tab = LogicalTreeHelper.FindVisualParent<TabItem>(this);
            _action.CloseTab(tab);
        }
    }
}
