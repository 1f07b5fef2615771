// Stand-in for the maker's framework class Lanlavik.Windows.Definition.BindInfo (assembly IW.Windows): what a control of a
// page is bound to, as the modeler defines it: the model (the lookup module) it shows.
using System.Windows;

namespace Lanlavik.Windows.Definition
{
    public static class BindInfo
    {
        /// <summary>The full name of the model (module) the control is bound to.</summary>
        public static readonly DependencyProperty ModelNameProperty =
            DependencyProperty.RegisterAttached("ModelName", typeof(string), typeof(BindInfo), new PropertyMetadata(null));

        public static string GetModelName(DependencyObject element)
        {
            return (string)element.GetValue(ModelNameProperty);
        }

        public static void SetModelName(DependencyObject element, string value)
        {
            element.SetValue(ModelNameProperty, value);
        }
    }
}
