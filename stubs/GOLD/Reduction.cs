// Stand-in for the GOLD parser engine's class GOLD.Reduction: the tokens a rule reduced, in the order of the rule's symbols.
using System.Collections.Generic;

namespace GOLD
{
    public class Reduction
    {
        private readonly List<Token> _tokens;

        public Reduction(Production parent, List<Token> tokens)
        {
            Parent = parent;
            _tokens = tokens;
        }

        /// <summary>The rule reduced.</summary>
        public Production Parent { get; }

        /// <summary>Free for the caller: the object it built for this reduction.</summary>
        public object Tag { get; set; }

        public Token this[int index] => _tokens[index];

        public int Count() => _tokens.Count;
    }
}
