// Stand-in for the maker's framework interface Lanlavik.IC.Common.Parsing.Parser: a backtracking parser over a string or a token list (covariant in its value).
namespace Lanlavik.IC.Common.Parsing
{
    public interface Parser<out T>
    {
        /// <summary>Reads at first; on success moves first past what was read and returns the value, else leaves first as it was.</summary>
        T Run(ParseContext context, ref int first, out bool success);
    }
}
