// Stand-in for the GOLD parser engine's class GOLD.Position: a line and column of the source text (both start at 1 here).
namespace GOLD
{
    public class Position
    {
        public Position(int line, int column)
        {
            Line = line;
            Column = column;
        }

        public int Line { get; }

        public int Column { get; }

        public override string ToString() => Line + ":" + Column;
    }
}
