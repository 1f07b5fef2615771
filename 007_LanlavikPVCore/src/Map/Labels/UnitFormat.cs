using System;
using System.Data;
using System.Linq;
using System.Globalization;


namespace Lanlavik.PV.Core.Map.Labels
{
    /// <summary>
    /// Dans la cadre de concaténation de deux valeurs, assure le bon traitement des valeurs nulles
    /// </summary>
    public sealed class UnitFormat : Formatter
    {
        private Formatter _specifier;
        private Formatter _suffix;

        /// <summary>
        /// Index de la valeur dans l'enregistrement à formater
        /// </summary>
        public int Index { get; private set; }

        public UnitFormat(int index, Formatter specifier, Formatter suffix)
        {
            this.Index = index;
            _specifier = specifier;
            _suffix = suffix;
        }

        public override string Format(IDataRecord record)
        {
            // A DB null value gives no label at all, and the specifier and suffix are not
            // evaluated.
            if (record.IsDBNull(this.Index))
            {
                return null;
            }

            var value = record.GetValue(this.Index);
            var formatSpecifier = _specifier.Format(record);
            // The specifier becomes the format, for example "N1" gives "{0:N1}"; a null specifier
            // gives "{0:}", which is the default format.
            var pattern = string.Format(CultureInfo.InvariantCulture, "{{0:{0}}}", formatSpecifier ?? string.Empty);

            var suffix = _suffix.Format(record);
            // The suffix is added after a space only when there is one, for example "12.5 ha".
            if (suffix != null)
            {
                pattern += " {1}";
            }

            return string.Format(CultureInfo.CurrentCulture, pattern, value, suffix);
        }
    }
}
