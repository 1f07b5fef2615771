// Stand-in for the maker's framework interface Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<T>:
// a view property that can also be set.
namespace Lanlavik.Windows.Data.PropertyDescription
{
    public interface IInputPropertyDescriptor<T> : IPropertyDescriptor<T>
    {
        void SetValue(Internal.IView view, T value, PropertyChangeTrigger trigger);
    }
}
