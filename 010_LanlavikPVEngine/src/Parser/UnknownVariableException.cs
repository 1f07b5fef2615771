using System;
using System.Globalization;

namespace Lanlavik.PV.Engine.Parser
{
    /// <summary>
    /// A variable, table or criterion of the formula that the node recognizer does not know.
    /// </summary>
    public class UnknownVariableException : Exception
    {
        public UnknownVariableException(int line, int column, string code)
            : base(string.Format(CultureInfo.InvariantCulture, "Variable inconnue '{0}' en ligne {1}, colonne {2}", code, line, column))
        {
            Line = line;
            Column = column;
            Code = code;
        }

        /// <summary>The code written in the formula.</summary>
        public string Code { get; }

        public int Line { get; }

        public int Column { get; }
    }
}
