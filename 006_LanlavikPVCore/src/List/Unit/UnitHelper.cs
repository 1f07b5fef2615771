namespace Lanlavik.PV.Core.List.Unit
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    using Lanlavik.PV.Common.List.Unit;

    /// <summary>
    /// The Unit helper
    /// </summary>
    public static class UnitHelper
    {
        /// <summary>
        /// Converts the reference unit into unitId
        /// </summary>
        /// <param name="unitId">the unit's id</param>
        /// <param name="value">the value</param>
        /// <param name="unitConversions">the unit conversion dictionary</param>
        /// <returns>the converted value in unitId's unit </returns>
        public static decimal? ConvertFromReferenceUnit(Guid unitId, decimal? value, Dictionary<Guid, decimal> unitConversions)
        {
            // Every dictionary overload returns null when the unit id is missing, its factor is
            // zero, or the value is null.
            decimal? destValue = null;

            decimal conversionTodivide;

            // TryGetValue leaves the factor at zero for an unknown id, and the zero check below
            // then turns that into a null result instead of an exception.
            unitConversions.TryGetValue(unitId, out conversionTodivide);
            if (conversionTodivide != 0 && value.HasValue)
            {
                // Dividing by the factor leaves the reference unit: a factor of 1000 turns 5000
                // into 5.
                destValue = value / conversionTodivide;
            }

            return destValue;
        }

        /// <summary>
        /// Converts the reference unit into unit
        /// </summary>
        /// <param name="unit">the unit</param>
        /// <param name="value">the value</param>
        /// <returns>the converted value in unit's unit </returns>
        public static decimal? ConvertFromReferenceUnit(Unit unit, decimal? value)
        {
            // A zero factor gives null rather than a DivideByZeroException.
            if (value.HasValue && unit.Conversion != 0)
            {
                return value / unit.Conversion;
            }

            return default(decimal?);
        }

        /// <summary>
        /// Converts the reference unit into unit, using conversion factor
        /// </summary>
        /// <param name="conversion">The conversion factor</param>
        /// <param name="value">the value</param>
        /// <returns>the converted value</returns>
        public static decimal? ConvertFromReferenceUnit(decimal conversion, decimal value)
        {
            if (conversion != 0)
            {
                return value / conversion;
            }

            return default(decimal?);
        }

        /// <summary>
        /// Converts the denominator reference into unit
        /// </summary>
        /// <param name="unitId">the unit's id</param>
        /// <param name="value">the value</param>
        /// <param name="unitConversions">the unit conversion dictionary</param>
        /// <returns>the converted value in unitId's unit </returns>
        public static decimal? ConvertFromDenominatorReferenceUnit(
            Guid unitId,
            decimal? value,
            Dictionary<Guid, decimal> unitConversions)
        {
            // Denominator conversions run opposite to numerator ones: a per-unit value is
            // multiplied when leaving the reference unit.
            decimal? vMeasurement = null;

            decimal conversion;
            unitConversions.TryGetValue(unitId, out conversion);
            if (conversion != 0 && value.HasValue)
            {
                // With a factor of 1000, a reference value of 0.002 per unit becomes 2 per target
                // unit.
                vMeasurement = value * conversion;
            }

            return vMeasurement;
        }

        /// <summary>
        /// Converts the denominator reference into unitId
        /// </summary>
        /// <param name="unit">the unit</param>
        /// <param name="value">the value</param>
        /// <returns>the converted value in unitId's unit </returns>
        public static decimal? ConvertFromDenominatorReferenceUnit(Unit unit, decimal? value)
        {
            decimal? denominatorValue = null;

            var conversion = unit.Conversion;
            if (conversion != 0 && value.HasValue)
            {
                denominatorValue = value * conversion;
            }

            return denominatorValue;
        }

        /// <summary>
        /// Converts the unit to reference unit
        /// </summary>
        /// <param name="unitId">the unit's id</param>
        /// <param name="value">the value</param>
        /// <param name="unitConversions">the unit conversion dictionary</param>
        /// <returns>the converted value in reference unit </returns>
        public static decimal? ConvertToReferenceUnit(Guid unitId, decimal? value, Dictionary<Guid, decimal> unitConversions)
        {
            decimal? destValue = null;

            decimal conversionTomultiply;
            unitConversions.TryGetValue(unitId, out conversionTomultiply);
            if (conversionTomultiply != 0 && value.HasValue)
            {
                destValue = value * conversionTomultiply;
            }

            return destValue;
        }

        /// <summary>
        /// Converts the unit to reference unit
        /// </summary>
        /// <param name="unit">the unit</param>
        /// <param name="value">the value</param>
        /// <returns>the converted value in reference unit </returns>
        public static decimal? ConvertToReferenceUnit(Unit unit, decimal? value)
        {
            // Unlike the other overloads there is no zero check here, so a zero factor yields 0
            // rather than null.
            if (value.HasValue)
            {
                return value * unit.Conversion;
            }

            return default(decimal?);
        }

        /// <summary>
        /// Converts the unit to reference denominator unit
        /// </summary>
        /// <param name="unitId">the unit's id</param>
        /// <param name="value">the value</param>
        /// <param name="unitConversions">the unit conversion dictionary</param>
        /// <returns>the converted value in reference unit </returns>
        public static decimal? ConvertToDenominatorReferenceUnit(
            Guid unitId,
            decimal? value,
            Dictionary<Guid, decimal> unitConversions)
        {
            decimal? vMeasurement = null;

            decimal conversion;
            unitConversions.TryGetValue(unitId, out conversion);

            if (conversion != 0 && value.HasValue)
            {
                // A value of 2 per unit with a factor of 1000 becomes 0.002 per reference unit.
                vMeasurement = value / conversion;
            }

            return vMeasurement;
        }

        /// <summary>
        /// Converts the unit to reference unit
        /// </summary>
        /// <param name="unit">the unit</param>
        /// <param name="value">the value</param>
        /// <returns>the converted value in reference unit </returns>
        public static decimal? ConvertToDenominatorReferenceUnit(Unit unit, decimal? value)
        {
            decimal? vMeasurement = null;

            decimal conversion = unit.Conversion;
            if (conversion != 0 && value.HasValue)
            {
                vMeasurement = value / conversion;
            }

            return vMeasurement;
        }

        /// <summary>
        /// Converts the unit to another unit
        /// </summary>
        /// <param name="fromUnitId">the unit's id to convert from</param>
        /// <param name="destUnitId">The destination unit's id</param>
        /// <param name="value">the value</param>
        /// <param name="unitConversions">The unit conversion dictionary</param>
        /// <returns>the converted value in reference unit </returns>
        public static decimal? ConvertBetweenUnits(
            Guid fromUnitId,
            Guid destUnitId,
            decimal? value,
            Dictionary<Guid, decimal> unitConversions)
        {
            // Goes through the reference unit; a null from either step gives null overall. From
            // factor 1000 to factor 10, a value of 3 becomes 3000 and then 300.
            var tempValue = ConvertToReferenceUnit(fromUnitId, value, unitConversions);

            return ConvertFromReferenceUnit(destUnitId, tempValue, unitConversions);
        }

        /// <summary>
        /// Converts the unit to another unit
        /// </summary>
        /// <param name="fromLookupUnit">the lookup unit to convert from</param>
        /// <param name="destLookupUnit">The lookup destination unit</param>
        /// <param name="value">the value</param>
        /// <returns>the converted value in reference unit </returns>
        public static decimal? ConvertBetweenUnits(
            LookupUnit fromLookupUnit,
            LookupUnit destLookupUnit,
            decimal? value)
        {
            if (value.HasValue)
            {
                // The source factor is not checked, so a zero source factor gives 0, while a zero
                // destination factor gives null.
                var tempValue = value * fromLookupUnit.Conversion;

                if (destLookupUnit.Conversion != 0)
                {
                    return tempValue / destLookupUnit.Conversion;
                }
            }

            return default(decimal?);
        }

        /// <summary>
        /// format a value to display with its symbol
        /// </summary>
        /// <param name="v">Value</param>
        /// <param name="conversion">Conversion</param>
        /// <param name="format">Format</param>
        /// <param name="symb">Symbol</param>
        /// <returns>formated value with conversion factor</returns>
        public static string Format(double v, double conversion, string format, string symb)
        {
            // Division is not guarded; with doubles a zero conversion gives infinity or NaN, and
            // with decimals the overload below throws.
            string result = (v / conversion).ToString(format, CultureInfo.CurrentCulture);
            if (!string.IsNullOrEmpty(symb))
            {
                // The symbol follows the number after one space, and is left out when it is null
                // or empty.
                result = string.Format(CultureInfo.CurrentCulture, "{0} {1}", result, symb);
            }

            return result;
        }

        /// <summary>
        /// format a value to display with its symbol
        /// </summary>
        /// <param name="v">Value</param>
        /// <param name="conversion">Conversion</param>
        /// <param name="format">Format</param>
        /// <param name="symb">Symbol</param>
        /// <returns>formated value with conversion factor</returns>
        public static string Format(decimal v, decimal conversion, string format, string symb)
        {
            string result = (v / conversion).ToString(format, CultureInfo.CurrentCulture);
            if (!string.IsNullOrEmpty(symb))
            {
                result = string.Format(CultureInfo.CurrentCulture, "{0} {1}", result, symb);
            }

            return result;
        }
    }
}
