// Stand-in for the maker's framework class Lanlavik.Windows.UIControl (assembly IW.Windows): a screen part of the client, the base of the product's user controls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Lanlavik.Windows
{
    public class UIControl : UserControl
    {
        /// <summary>Links a property of a child element to a property (by path) of the element's data context, both
        /// ways: a value the user sets in the element reaches the data context's property.</summary>
        protected BindingExpressionBase CreateDataLink(DependencyObject target, DependencyProperty targetProperty, string path)
        {
            return BindingOperations.SetBinding(target, targetProperty, new Binding(path) { Mode = BindingMode.TwoWay });
        }
    }
}
