// Stand-in for the maker's framework classes Lanlavik.Windows.Data.DataLink and DataLinkOperations: a data link is a
// WPF binding on a property path, set on and cleared from a target property through the WPF binding operations.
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
        public static BindingExpressionBase SetBinding(DependencyObject target, DependencyProperty dp, DataLink dataLink)
        {
            return BindingOperations.SetBinding(target, dp, dataLink);
        }

        public static void ClearBinding(this DependencyObject target, DependencyProperty dp)
        {
            BindingOperations.ClearBinding(target, dp);
        }
    }
}
