/*
 * Supplies a label formatter that ignores the record and returns the fixed text given at
 * construction.
 */
using System.Data;
using Lanlavik.PV.Core.Map.Labels;

namespace Lanlavik.PV.Core.Map.Labels
{
    public sealed class LiteralFormat : Formatter
    {
        private string _value;

        public LiteralFormat(string value)
        {
            // Stored as given, so a null value makes Format return null.
            _value = value;
        }

        public override string Format(IDataRecord @record)
        {
            return _value;
        }
    }
}
