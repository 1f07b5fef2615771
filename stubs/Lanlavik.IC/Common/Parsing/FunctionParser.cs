// Stand-in for the maker's framework: a Parser built from a function.
using System;

namespace Lanlavik.IC.Common.Parsing
{
    public sealed class FunctionParser<T> : Parser<T>
    {
        /// <summary>Reads at first; on success moves first past what was read and sets result.</summary>
        public delegate bool ParseFunction(ParseContext context, ref int first, ref T result);

        private readonly ParseFunction _parse;

        public FunctionParser(ParseFunction parse)
        {
            _parse = parse ?? throw new ArgumentNullException(nameof(parse));
        }

        public T Run(ParseContext context, ref int first, out bool success)
        {
            int position = first;
            T value = default;
            success = _parse(context, ref position, ref value);
            if (!success)
                return default;
            first = position;
            return value;
        }
    }
}
