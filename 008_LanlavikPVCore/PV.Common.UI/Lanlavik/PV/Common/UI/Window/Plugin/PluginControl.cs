using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Common.UI.Window.Plugin
{
    /// <summary>
    /// The bar of a form's plug-ins: it shows the plug-ins its data context (the form's plug-in context) lists.
    /// </summary>
    public class PluginControl : ItemsControl
    {
        public PluginControl()
        {
            DataContextChanged += (s, e) => ItemsSource = e.NewValue as IEnumerable;
        }
    }
}
