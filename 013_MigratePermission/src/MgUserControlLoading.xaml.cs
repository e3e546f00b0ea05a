/*
 * Builds a loading user control from its XAML content only. Its canvas load, canvas unload and
 * visibility handlers are empty, so no timer, animation or state change runs in this code.
 */
using System.Windows;
using System.Windows.Controls;

namespace MigratePermission
{
    /// <summary>
    /// Interaction logic for MgUserControlLoading.xaml
    /// </summary>
    public partial class MgUserControlLoading : UserControl
    {
        public MgUserControlLoading()
        {
            InitializeComponent();
        }

        private void Canvas_Loaded_1(object sender, RoutedEventArgs e)
        {

        }

        private void Canvas_Unloaded_1(object sender, RoutedEventArgs e)
        {

        }

        private void UserControl_IsVisibleChanged_1(object sender, DependencyPropertyChangedEventArgs e)
        {
            
        }
    }
}
