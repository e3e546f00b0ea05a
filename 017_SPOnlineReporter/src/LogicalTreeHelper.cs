using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SPOnlineReporter
{
    /// <summary>
    /// Helper class for the LogicalTreeHelper
    /// </summary>
    public class LogicalTreeHelper
    {
        #region Constructor

        /// <summary>
        /// Static helper: the constructor is private
        /// </summary>
        private LogicalTreeHelper()
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Finds a parent of a given item on the visual tree.
        /// </summary>
        /// <param name="sender">A direct or indirect child of the queried item. </param>
        /// <returns>The first parent item that matches the submitted type parameter. If not matching item can be found, a null reference is being returned.</returns>
        public static TabItem FindVisualParent<TabItem>(DependencyObject sender) where TabItem : DependencyObject
        {
            // Reaching the root gives a null parent, which ends the recursion with null.
            if (sender == null)
                return null;

            // Only ancestors are tested, never sender itself, so a sender of the requested type is
            // skipped and the search goes on upward.
            if (VisualTreeHelper.GetParent(sender) is TabItem)
                return VisualTreeHelper.GetParent(sender) as TabItem;
            else
                return FindVisualParent<TabItem>(VisualTreeHelper.GetParent(sender));
        }
        #endregion
    }
}
