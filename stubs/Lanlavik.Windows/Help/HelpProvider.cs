// Stand-in for the maker's framework class Lanlavik.Windows.Help.HelpProvider: the key of the online help page of an
// element (a screen gives its class name), kept on the element; F1 opens the page of the nearest element that has one.
using System.Windows;

namespace Lanlavik.Windows.Help
{
    public static class HelpProvider
    {
        public static readonly DependencyProperty HelpStringProperty =
            DependencyProperty.RegisterAttached("HelpString", typeof(string), typeof(HelpProvider), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static void SetHelpString(DependencyObject element, string value) => element.SetValue(HelpStringProperty, value);

        public static string GetHelpString(DependencyObject element) => (string)element.GetValue(HelpStringProperty);
    }
}
