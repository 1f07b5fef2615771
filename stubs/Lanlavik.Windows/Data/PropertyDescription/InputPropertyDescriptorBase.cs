// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.InputPropertyDescriptorBase: the
// base of the input properties of a view, giving their name.
namespace Lanlavik.Windows.Data.PropertyDescription
{
    public abstract class InputPropertyDescriptorBase
    {
        protected InputPropertyDescriptorBase(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
