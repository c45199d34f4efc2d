/*
 * Finds the first ScrollViewer in a WPF visual tree by depth-first search, checking the given
 * element before its children.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SwatLauncher.Helpers
{
    public static class UIHelper
    {
        public static ScrollViewer GetScrollViewer(DependencyObject dependencyObject)
        {
            if (dependencyObject is ScrollViewer scrollViewer)
            {
                return scrollViewer;
            }

            // A match deep inside an earlier child wins over later siblings; null only when the
            // whole subtree has none.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dependencyObject); i++)
            {
                var child = VisualTreeHelper.GetChild(dependencyObject, i);
                var result = GetScrollViewer(child);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }
    }
}
