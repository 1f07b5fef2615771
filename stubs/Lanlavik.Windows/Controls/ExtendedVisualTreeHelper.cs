// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedVisualTreeHelper (assembly IW.Windows): walks
// the visual tree of WPF.
using System.Windows;
using System.Windows.Media;

namespace Lanlavik.Windows.Controls
{
    public static class ExtendedVisualTreeHelper
    {
        /// <summary>The nearest element of type <typeparamref name="T"/> among the element and its visual parents; null
        /// when none.</summary>
        public static T GetParentByType<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null && !(element is T))
            {
                element = element is Visual || element is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(element)
                    : LogicalTreeHelper.GetParent(element);
            }

            return (T)element;
        }
    }
}
