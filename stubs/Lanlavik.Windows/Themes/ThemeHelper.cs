// Stand-in for the maker's framework class Lanlavik.Windows.Themes.ThemeHelper (assembly IW.Windows): the resources of the
// application's theme (icons, brushes, styles) by key.
using System.Windows;

namespace Lanlavik.Windows.Themes
{
    public static class ThemeHelper
    {
        /// <summary>The theme's resource of that key, as the running application holds it; null when there is none.</summary>
        public static object FindResource(object key) => Application.Current?.TryFindResource(key);
    }
}
