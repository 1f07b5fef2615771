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

        /// <summary>The parser, its value dropped (see Parse.Omit).</summary>
        public static Parser<Unused> Omit<T>(this Parser<T> parser) => Parsing.Parse.Omit(parser);

        /// <summary>The parser or nothing (see Parse.Optional).</summary>
        public static Parser<Option<T>> Optional<T>(this Parser<T> parser) => Parsing.Parse.Optional(parser);

        public static bool Parse<T>(this Parser<T> parser, ParseContext context, ref int first)
        {
            parser.Run(context, ref first, out bool success);
            return success;
        }
    }
}
