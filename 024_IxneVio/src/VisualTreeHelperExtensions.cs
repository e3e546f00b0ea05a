using System.Windows;
using System.Windows.Media;

namespace IxneVio
{
    public static class VisualTreeHelperExtensions
    {
        /// <summary>
        /// Walks up the visual tree, starting at the parent, and returns the first ancestor of type
        /// T. It returns null at the root, so the start object itself is never returned.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject dependencyObject)
                    where T : class
        {
            DependencyObject target = dependencyObject;
            do
            {
                // GetParent throws if passed a non-visual object, so the start must be a Visual or
                // Visual3D.
                target = VisualTreeHelper.GetParent(target);
            }
            while (target != null && !(target is T));
            return target as T;
        }
    }
}
