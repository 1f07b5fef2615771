// Stand-in for the maker's framework interface Lanlavik.Windows.Data.PropertyDescription.IPropertyDescriptor<T>: a view
// property read as a T.
namespace Lanlavik.Windows.Data.PropertyDescription
{
    public interface IPropertyDescriptor<T> : IPropertyDescriptor
    {
        T GetValue(Internal.IView view);
    }
}
