// Stand-in for the GOLD parser engine's class GOLD.Token: a terminal read from the text (Data is its text) or a reduced nonterminal (Data is its Reduction).
namespace GOLD
{
    public class Token
    {
        private readonly Position _position;

        public Token(string symbol, object data, Position position)
        {
            Symbol = symbol;
            Data = data;
            _position = position;
        }

        /// <summary>The name of the grammar symbol, as written in the grammar table.</summary>
        public string Symbol { get; }

        /// <summary>The text read, a Reduction, or whatever the caller put in its place.</summary>
        public object Data { get; set; }

        /// <summary>Where the token (a nonterminal: its first terminal) starts.</summary>
        public Position Position() => _position;

        public override string ToString() => Symbol;
    }
}
