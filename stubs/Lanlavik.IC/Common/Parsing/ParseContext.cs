// Stand-in for the maker's framework class Lanlavik.IC.Common.Parsing.ParseContext: the input a parser reads, and where it failed furthest.
namespace Lanlavik.IC.Common.Parsing
{
    public abstract class ParseContext
    {
        /// <summary>Position just after the last input element.</summary>
        public int Last { get; set; }

        /// <summary>Furthest position where a parser failed, -1 when none did.</summary>
        public int ErrorPosition { get; private set; } = -1;

        /// <summary>What was expected at ErrorPosition (the name given to Trace, when there is one).</summary>
        public string Expected { get; private set; }

        public void SetError(int position, string expected)
        {
            if (position > ErrorPosition || (position == ErrorPosition && Expected == null))
            {
                ErrorPosition = position;
                Expected = expected;
            }
        }
    }
}
