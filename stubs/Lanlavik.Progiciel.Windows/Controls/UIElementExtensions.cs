// Stand-in for the maker's framework class Lanlavik.Windows.Controls.UIElementExtensions (assembly IP.Windows): the
// attached settings a page puts on its labels: whether the field they name is required, and whether a header label is
// shown.
using System.Windows;

namespace Lanlavik.Windows.Controls
{
    public static class UIElementExtensions
    {
        public static readonly DependencyProperty IsRequiredProperty =
            DependencyProperty.RegisterAttached("IsRequired", typeof(bool), typeof(UIElementExtensions), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty HeaderTextBlockVisibilityProperty =
            DependencyProperty.RegisterAttached("HeaderTextBlockVisibility", typeof(Visibility), typeof(UIElementExtensions),
                new FrameworkPropertyMetadata(Visibility.Visible, (d, e) => ((UIElement)d).Visibility = (Visibility)e.NewValue));

        /// <summary>Whether the field the label names must be filled in.</summary>
        public static bool GetIsRequired(UIElement element) => (bool)element.GetValue(IsRequiredProperty);

        public static void SetIsRequired(UIElement element, bool value) => element.SetValue(IsRequiredProperty, value);

        /// <summary>Whether the header label is shown.</summary>
        public static Visibility GetHeaderTextBlockVisibility(UIElement element) => (Visibility)element.GetValue(HeaderTextBlockVisibilityProperty);

        public static void SetHeaderTextBlockVisibility(UIElement element, Visibility value) => element.SetValue(HeaderTextBlockVisibilityProperty, value);
    }
}
