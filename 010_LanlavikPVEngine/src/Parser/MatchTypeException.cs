using System;
using System.Globalization;

namespace Lanlavik.PV.Engine.Parser
{
    /// <summary>
    /// The operands of an operator, function or SI do not have the types it takes.
    /// </summary>
    public class MatchTypeException : Exception
    {
        public MatchTypeException(int line, int column)
            : base(string.Format(CultureInfo.InvariantCulture, "Types incompatibles en ligne {0}, colonne {1}", line, column))
        {
            Line = line;
            Column = column;
        }

        public int Line { get; }

        public int Column { get; }
    }
}
