// Stand-in for the maker's framework class Lanlavik.IC.Common.Parsing.ParseContextTokens: a list of tokens read one by one.
using System.Collections.Generic;

namespace Lanlavik.IC.Common.Parsing
{
    public class ParseContextTokens : ParseContext
    {
        public IList<Token> Input { get; set; }
    }
}
