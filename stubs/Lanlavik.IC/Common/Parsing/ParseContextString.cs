// Stand-in for the maker's framework class Lanlavik.IC.Common.Parsing.ParseContextString: a string read character by character.
namespace Lanlavik.IC.Common.Parsing
{
    public class ParseContextString : ParseContext
    {
        public string Input { get; set; }
    }
}
