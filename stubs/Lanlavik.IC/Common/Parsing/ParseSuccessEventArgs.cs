// Stand-in for the maker's framework: what a parser's OnSuccess check is given, the value read and whether the parse
// succeeds.
namespace Lanlavik.IC.Common.Parsing
{
    public class ParseSuccessEventArgs<T>
    {
        public ParseSuccessEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }

        /// <summary>True unless the check takes the success back.</summary>
        public bool Success { get; set; } = true;
    }
}
