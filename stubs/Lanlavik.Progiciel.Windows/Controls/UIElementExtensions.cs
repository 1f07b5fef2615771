// Stand-in for the maker's framework class Lanlavik.Windows.Controls.UIElementExtensions (assembly IP.Windows): attached
// properties of the application's labels: whether a label shows as a heading, and whether the field it names is required
// (shown in bold).
using System.Windows;

namespace Lanlavik.Windows.Controls
{
    public static class UIElementExtensions
    {
        public static readonly DependencyProperty HeaderTextBlockVisibilityProperty =
            DependencyProperty.RegisterAttached("HeaderTextBlockVisibility", typeof(Visibility), typeof(UIElementExtensions),
                new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty IsRequiredProperty =
            DependencyProperty.RegisterAttached("IsRequired", typeof(bool), typeof(UIElementExtensions),
                new PropertyMetadata(false, (d, e) =>
                {
                    if (d is System.Windows.Controls.TextBlock textBlock)
                        textBlock.FontWeight = (bool)e.NewValue ? FontWeights.Bold : FontWeights.Normal;
                }));

        public static Visibility GetHeaderTextBlockVisibility(DependencyObject element) => (Visibility)element.GetValue(HeaderTextBlockVisibilityProperty);

        public static void SetHeaderTextBlockVisibility(DependencyObject element, Visibility value) => element.SetValue(HeaderTextBlockVisibilityProperty, value);

        public static bool GetIsRequired(DependencyObject element) => (bool)element.GetValue(IsRequiredProperty);

        public static void SetIsRequired(DependencyObject element, bool value) => element.SetValue(IsRequiredProperty, value);
    }
}
