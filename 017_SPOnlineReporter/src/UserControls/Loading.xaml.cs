/*
 * Defines a WPF user control whose constructor builds its content from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace SPOnlineReporter.UserControls
{
    public partial class Loading : UserControl
    {
        public Loading()
        {
            InitializeComponent();
        }
    }
}
