// Stand-in for the maker's framework interface Lanlavik.Windows.Data.PropertyDescription.IPropertyDescriptor: a named
// property of a view, whose value it reads from the view and whose change it announces.
namespace Lanlavik.Windows.Data.PropertyDescription
{
    public interface IPropertyDescriptor
    {
        string Name { get; }

        object GetValue(object view);
    }
}
