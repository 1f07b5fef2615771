/*
 * Shows a numeric value in a chosen unit and reads edited text back into the base value. Convert
 * divides by the unit's Conversion factor, formats the quotient and may append the symbol.
 * ConvertBack strips that symbol, parses the text and multiplies by the same factor, so a value
 * survives a round trip up to the rounding the format applies. Both methods read their settings
 * from a UnitConverterParameters passed as the converter parameter.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;
using Lanlavik.PV.Common.List.Unit;

namespace Lanlavik.PV.Core.Map.Converter
{
    /// <summary>
    /// Converter that aims to provide a decimal value converted to a given unit.
    /// </summary>
    public class UnitConverter : IValueConverter
    {
        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "This exception have to be throwed")]
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only double and decimal inputs are converted; anything else, or a missing parameter,
            // shows as empty text.
            if ((!(value is double) && !(value is decimal)) || parameter == null)
            {
                return string.Empty;
            }

            UnitConverterParameters converterParameters = (UnitConverterParameters)parameter;

            string valueWithFormatedString = string.Empty;

            double doubleValue = 0;

            if (value is double)
            {
                doubleValue = (double)value;
            }
            else if (value is decimal)
            {
                // Decimal input is narrowed to double, so all the arithmetic below runs in double
                // precision.
                doubleValue = (double)(decimal)value;
            }

            // Without a unit the factor is 1, and the value is shown unchanged.
            double conversion = converterParameters.Unit != null ? (double)converterParameters.Unit.Conversion : 1;

            if (converterParameters.Format != null)
            {
                // Format is spliced into a composite format item: with Format 0.00, value 25000
                // and Conversion 10000 the text is 2.50.
                valueWithFormatedString = string.Format(culture, "{0:" + converterParameters.Format + "}", doubleValue / conversion);
            }
            else
            {
                valueWithFormatedString = (doubleValue / conversion).ToString(culture);
            }

            if (converterParameters.Symbol && converterParameters.Unit != null)
            {
                valueWithFormatedString = valueWithFormatedString + " " + converterParameters.Unit.Symbol;
            }

            return valueWithFormatedString;
        }

        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "This exception have to be throwed")]
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            UnitConverterParameters converterParameters = (UnitConverterParameters)parameter;
            string stringToConvert = (string)value;

            if (converterParameters.Symbol == true && converterParameters.Unit != null && stringToConvert.EndsWith(converterParameters.Unit.Symbol, StringComparison.Ordinal))
            {
                // Strips exactly as many trailing characters as the symbol has, when the text ends
                // with it; the separating space is left for Parse to accept as trailing
                // whitespace.
                stringToConvert = stringToConvert.Remove(stringToConvert.Length-(converterParameters.Unit.Symbol.Length));
            }

            if (targetType == typeof(double))
            {
                // Reverses Convert: text 2.50 with Conversion 10000 parses to 2.5 and returns
                // 25000. Parse throws FormatException on text it cannot read.
                return double.Parse(stringToConvert, culture) * (converterParameters.Unit != null ? (double)converterParameters.Unit.Conversion : 1);
            }

            if (targetType == typeof(decimal))
            {
                // The decimal path keeps decimal precision and multiplies by Conversion without a
                // double cast.
                return decimal.Parse(stringToConvert, culture) * (converterParameters.Unit != null ? converterParameters.Unit.Conversion : 1m);
            }

            throw new NotSupportedException();
        }
    }
}
