// Stand-in for the maker's framework struct Lanlavik.IC.Common.Parsing.Option: the value of an optional parser, present or not.
namespace Lanlavik.IC.Common.Parsing
{
    public struct Option<T>
    {
        public Option(T value)
        {
            Value = value;
            HasValue = true;
        }

        public bool HasValue { get; }

        public T Value { get; }
    }
}
