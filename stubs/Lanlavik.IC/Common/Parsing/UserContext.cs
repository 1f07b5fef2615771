// Stand-in for the maker's framework class Lanlavik.IC.Common.Parsing.UserContext: what a result builder knows of the parse (context and span).
namespace Lanlavik.IC.Common.Parsing
{
    public class UserContext
    {
        public UserContext(ParseContext context, int first, int last)
        {
            Context = context;
            First = first;
            Last = last;
        }

        public ParseContext Context { get; }

        /// <summary>Position of the first element read.</summary>
        public int First { get; }

        /// <summary>Position just after the last element read.</summary>
        public int Last { get; }
    }
}
