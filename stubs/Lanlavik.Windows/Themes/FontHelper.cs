// Stand-in for the maker's framework class Lanlavik.Windows.Themes.FontHelper (assembly IW.Windows): the fonts of the
// application's theme.
using System.Windows;
using System.Windows.Media;

namespace Lanlavik.Windows.Themes
{
    public static class FontHelper
    {
        /// <summary>The font the application's texts are shown in: the theme's resource "ApplicationFont", else the
        /// system's message font.</summary>
        public static FontFamily ApplicationFont => ThemeHelper.FindResource("ApplicationFont") as FontFamily ?? SystemFonts.MessageFontFamily;
    }
}
