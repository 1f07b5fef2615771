// Stand-in for the GOLD parser engine's class GOLD.Production: one rule of the grammar table, "Head ::= symbols".
using System.Collections.Generic;

namespace GOLD
{
    public class Production
    {
        private readonly short _tableIndex;

        public Production(short tableIndex, string head, IReadOnlyList<string> handle)
        {
            _tableIndex = tableIndex;
            Head = head;
            Handle = handle;
        }

        public string Head { get; }

        /// <summary>The symbols of the right-hand side.</summary>
        public IReadOnlyList<string> Handle { get; }

        /// <summary>The rule's number in the grammar table.</summary>
        public short TableIndex() => _tableIndex;

        public override string ToString() => Head + " ::= " + string.Join(" ", Handle);
    }
}
