// Stand-in for the maker's framework class Lanlavik.IC.Common.Parsing.Token: a token with its kind, value and source span.
namespace Lanlavik.IC.Common.Parsing
{
    public class Token
    {
        /// <summary>The kind of the token, as a number.</summary>
        public int Id { get; set; }

        /// <summary>Offset of the first character in the source text.</summary>
        public int Pos { get; set; }

        /// <summary>Offset just after the last character in the source text.</summary>
        public int Last { get; set; }

        public object Value { get; set; }

        public override string ToString() => $"{Id}:{Value}@{Pos}";
    }
}
