// Stand-in for the maker's framework class Lanlavik.Windows.LocalizedResourceManager: the resource context of an element
// (the prefix its localized texts are looked up under), inherited by the elements it holds; a detail shown in a dialog
// takes the context of the form it comes from.
using System.Windows;

namespace Lanlavik.Windows
{
    public static class LocalizedResourceManager
    {
        public static readonly DependencyProperty ResourceContextProperty =
            DependencyProperty.RegisterAttached("ResourceContext", typeof(string), typeof(LocalizedResourceManager),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static string GetResourceContext(DependencyObject element) => (string)element.GetValue(ResourceContextProperty);

        public static void SetResourceContext(DependencyObject element, string value) => element.SetValue(ResourceContextProperty, value);
    }
}
