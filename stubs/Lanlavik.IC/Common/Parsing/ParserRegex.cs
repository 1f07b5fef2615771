// Stand-in for the maker's framework class Lanlavik.IC.Common.Parsing.ParserRegex: a parser reading, on a string, what a
// regular expression matches at the position (after what is skipped), its value built from the match.
using System;
using System.Text.RegularExpressions;

namespace Lanlavik.IC.Common.Parsing
{
    public class ParserRegex<T> : Parser<T>
    {
        private readonly Regex _regex;
        private readonly Func<SelectContext, Match, T> _build;

        public ParserRegex(Regex regex, Func<SelectContext, Match, T> build)
        {
            _regex = regex;
            _build = build;
        }

        public T Run(ParseContext context, ref int first, out bool success)
        {
            var ctx = (ParseContextString)context;
            int start = context.SkipFrom(first);
            int last = Math.Min(ctx.Last, ctx.Input.Length);
            Match match = start <= last ? _regex.Match(ctx.Input, start, last - start) : Match.Empty;
            success = match.Success && match.Index == start;
            if (!success)
            {
                context.SetError(start, _regex.ToString());
                return default;
            }
            first = start + match.Length;
            return _build(new SelectContext(context, start, first), match);
        }
    }
}
