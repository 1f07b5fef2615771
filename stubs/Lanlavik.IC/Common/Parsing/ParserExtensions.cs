// Stand-in for the maker's framework: running a Parser with the result in a ref argument.
namespace Lanlavik.IC.Common.Parsing
{
    public static class ParserExtensions
    {
        /// <summary>On success moves first past what was read and sets result; else leaves both as they were.</summary>
        public static bool Parse<T>(this Parser<T> parser, ParseContext context, ref int first, ref T result)
        {
            T value = parser.Run(context, ref first, out bool success);
            if (success)
                result = value;
            return success;
        }

        public static bool Parse<T>(this Parser<T> parser, ParseContext context, ref int first)
        {
            parser.Run(context, ref first, out bool success);
            return success;
        }
    }
}
