// Stand-in for the maker's framework classes Lanlavik.Windows.Data.DataLink and DataLinkOperations: a binding of a
// control's property to a path of its data context (a WPF binding), set and cleared as WPF's BindingOperations do.
using System.Windows;
using System.Windows.Data;

namespace Lanlavik.Windows.Data
{
    public class DataLink : Binding
    {
        public DataLink(string path) : base(path)
        {
        }
    }

    public static class DataLinkOperations
    {
        public static BindingExpressionBase SetBinding(DependencyObject target, DependencyProperty property, DataLink link)
        {
            return BindingOperations.SetBinding(target, property, link);
        }

        public static void ClearBinding(DependencyObject target, DependencyProperty property)
        {
            BindingOperations.ClearBinding(target, property);
        }
    }
}
