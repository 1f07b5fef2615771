// Stand-in for the maker's framework class Lanlavik.Windows.Lookups.ValueEntity<T>: one value offered by a value lookup
// (an enum member, a code...).
namespace Lanlavik.Windows.Lookups
{
    public class ValueEntity<T>
    {
        public ValueEntity()
        {
        }

        public ValueEntity(T value)
        {
            Value = value;
        }

        public T Value { get; set; }

        public override string ToString() => Value?.ToString() ?? string.Empty;
    }
}
