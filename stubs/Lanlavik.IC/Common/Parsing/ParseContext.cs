// Stand-in for the maker's framework class Lanlavik.IC.Common.Parsing.ParseContext: the input a parser reads, and where it failed furthest.
using System;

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

        /// <summary>What is skipped before each element read (blanks): from a position, the position past it; null when
        /// nothing is skipped.</summary>
        public Func<ParseContext, int, int> Skipper { get; set; }

        /// <summary>The position past what the skipper reads from position (position itself without a skipper).</summary>
        public int SkipFrom(int position)
        {
            Func<ParseContext, int, int> skipper = Skipper;
            if (skipper == null)
                return position;
            Skipper = null; // what the skipper reads is not skipped itself
            try
            {
                return skipper(this, position);
            }
            finally
            {
                Skipper = skipper;
            }
        }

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
