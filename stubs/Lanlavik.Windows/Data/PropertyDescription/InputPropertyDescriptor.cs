// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.InputPropertyDescriptor: a property
// of a view the user can enter (the base of the value properties, whatever their value's type); lookups are initialized
// per such property.
namespace Lanlavik.Windows.Data.PropertyDescription
{
    public abstract class InputPropertyDescriptor : InputPropertyDescriptorBase, IPropertyDescriptor
    {
        protected InputPropertyDescriptor(string name) : base(name)
        {
        }

        public abstract object GetValue(object view);
    }
}
