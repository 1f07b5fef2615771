using System;
using System.Globalization;

namespace Lanlavik.PV.Engine.Parser
{
    /// <summary>
    /// A formula that cannot be compiled: the line and column where the compiler stopped and the kind
    /// of error (BusinessErrorKindsPV.Parser).
    /// </summary>
    public class ParseException : Exception
    {
        public ParseException(int line, int column, int errorKind)
            : this(line, column, errorKind, string.Format(CultureInfo.InvariantCulture, "Erreur {0} en ligne {1}, colonne {2}", errorKind, line, column))
        {
        }

        private ParseException(int line, int column, int errorKind, string message)
            : base(message)
        {
            Line = line;
            Column = column;
            ErrorKind = errorKind;
        }

        public int Line { get; }

        public int Column { get; }

        public int ErrorKind { get; }
    }
}
