// Stand-in for the maker's framework class Lanlavik.IC.Common.Parsing.SelectContext: the span a Select builder turns into a value.
namespace Lanlavik.IC.Common.Parsing
{
    public class SelectContext : UserContext
    {
        public SelectContext(ParseContext context, int first, int last) : base(context, first, last) { }
    }
}
