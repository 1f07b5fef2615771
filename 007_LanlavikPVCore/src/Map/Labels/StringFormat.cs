/*
 * Formats one column of a data record with string.Format in the current culture, returning null
 * instead of an empty result.
 */
using System;
using System.Data;
using System.Linq;
using System.Globalization;


namespace Lanlavik.PV.Core.Map.Labels
{
    /// <summary>
    /// Formatteur utilisant string.Format
    /// </summary>
    public sealed class StringFormat : Formatter
    {
        private string _format;

        /// <summary>
        /// Index de la valeur dans l'enregistrement à formater
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// A null or empty format gives "{0}"; format "N2" gives "{0:N2}", so 3.5 is written as
        /// "3.50" in an English culture.
        /// </summary>
        public StringFormat(int index, string format)
        {
            this.Index = index;
            if (string.IsNullOrEmpty(format))
            {
                _format = "{0}";
            }
            else
            {
                _format = "{0:" + format + "}";
            }
        }


        public override string Format(IDataRecord record)
        {
            var value = record.GetValue(this.Index);
            // A null value gives null; a DBNull value is formatted and yields an empty string,
            // returned as null below.
            if (value == null)
            {
                return null;
            }

            var result = string.Format(CultureInfo.CurrentCulture, _format, value);
            if (result.Length == 0)
            {
                return null;
            }

            return result;
        }
    }
}
