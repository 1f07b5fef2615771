// Stand-in for the maker's framework struct Lanlavik.IC.Common.Parsing.Unused: the value of a parser whose result is dropped.
namespace Lanlavik.IC.Common.Parsing
{
    public struct Unused
    {
        public static readonly Unused Value = default;
    }
}
