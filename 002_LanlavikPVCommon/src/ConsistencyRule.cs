using System;
using Lanlavik;
using Lanlavik.Data;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Consistency checks shared by the rules: a number within its bounds, two dates in order. A value out of its bounds gets a violation
    /// on the entity's property, of kind InvalidNumber, at the level asked (Error unless said).
    /// </summary>
    public static class ConsistencyRule
    {
        /// <summary>The months, numbered as <see cref="DateTime.Month"/> counts them (the date checks build their bounds with them).</summary>
        public enum Month
        {
            January = 1,
            February = 2,
            March = 3,
            April = 4,
            May = 5,
            June = 6,
            July = 7,
            August = 8,
            September = 9,
            October = 10,
            November = 11,
            December = 12
        }

        public static void CheckNumberRange(decimal value, decimal minimumValue, decimal maximumValue, object entity, string propertyName, BusinessResult businessResult)
        {
            CheckNumberRange(value, minimumValue, maximumValue, entity, propertyName, businessResult, BusinessViolationLevel.Error);
        }

        public static void CheckNumberRange(decimal value, decimal minimumValue, decimal maximumValue, object entity, string propertyName, BusinessResult businessResult, BusinessViolationLevel violationLevel)
        {
            if (value < minimumValue || value > maximumValue)
            {
                businessResult.EntitiesRef[entity].PropertiesRef[propertyName].Violations.Add(BusinessErrorKinds.Rule.InvalidNumber, violationLevel);
            }
        }

        /// <summary>
        /// A number within its bounds (included), checked for a field the entity's properties do not name (the field is
        /// named by the resource of its label): out of them, the entity gets an invalid number error whose message is the
        /// value-in-range one, with the field's label and the bounds.
        /// </summary>
        public static void CheckNumberRange(decimal value, decimal minimumValue, decimal maximumValue, object entity, BusinessResult businessResult, string propertyNameResourceId)
        {
            if (value < minimumValue || value > maximumValue)
            {
                businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKinds.Rule.InvalidNumber, BusinessViolationLevel.Error,
                    "Common.Message.ValueInRangeError", minimumValue, maximumValue, propertyNameResourceId);
            }
        }

        /// <summary>A whole number within the range (bounds included); out of it, the property gets an invalid number error.</summary>
        public static void CheckIntegerRange(int value, int minValue, int maxValue, object entity, string propertyName, BusinessResult businessResult)
        {
            CheckNumberRange(value, minValue, maxValue, entity, propertyName, businessResult);
        }

        /// <summary>A whole number within the range (bounds included): the result holds, out of it, the message on the
        /// entity's property at Error level.</summary>
        public static BusinessResult CheckIntegerRange(int value, int minValue, int maxValue, object entity, string propertyName, string message)
        {
            BusinessResult businessResult = new BusinessResult();
            if (value < minValue || value > maxValue)
            {
                businessResult.EntitiesRef[entity].PropertiesRef[propertyName].Violations.Add(BusinessErrorKinds.Rule.InvalidNumber, BusinessViolationLevel.Error, message);
            }

            return businessResult;
        }

        /// <summary>
        /// A number within bounds that may be missing (a null bound sets no limit), as a characteristic's value is checked:
        /// the result holds, when the value is out of them, a violation on the entity's property, of kind InvalidNumber, whose
        /// arguments are the bounds written with the numeric format (the characteristic's digits).
        /// </summary>
        public static BusinessResult CheckNumberRange(decimal value, decimal? minValue, decimal? maxValue, object entity, string propertyName, string numericFormat)
        {
            BusinessResult businessResult = new BusinessResult();
            if ((minValue.HasValue && value < minValue.Value) || (maxValue.HasValue && value > maxValue.Value))
            {
                businessResult.EntitiesRef[entity].PropertiesRef[propertyName].Violations.Add(BusinessErrorKinds.Rule.InvalidNumber, BusinessViolationLevel.Error,
                    "Core.Characteristic.Message.NumberOutOfRange",
                    minValue?.ToString(numericFormat, System.Globalization.CultureInfo.CurrentCulture),
                    maxValue?.ToString(numericFormat, System.Globalization.CultureInfo.CurrentCulture));
            }

            return businessResult;
        }

        /// <summary>Whether the date lies between the bounds, bounds included (the ferti plot's destruction and harvest
        /// dates are checked against the harvest year's span with it).</summary>
        public static bool CheckDateBetween(DateTime date, DateTime minimumDate, DateTime maximumDate)
        {
            return date >= minimumDate && date <= maximumDate;
        }

        /// <summary>
        /// Two dates in order: when both are given and the end comes before the start (on the date only; for Before, an
        /// end not after the start), the end date's property gets the message at Error level.
        /// </summary>
        public static void CheckNullableDateConsistency(DateTime? startDate, DateTime? endDate, object entity, string startPropertyName, string endPropertyName, string message, BusinessResult businessResult)
        {
            CheckNullableDateConsistency(startDate, endDate, entity, startPropertyName, endPropertyName, message, businessResult, DateComparisonType.DateOnly);
        }

        public static void CheckNullableDateConsistency(DateTime? startDate, DateTime? endDate, object entity, string startPropertyName, string endPropertyName, string message, BusinessResult businessResult, DateComparisonType comparisonType)
        {
            if (!startDate.HasValue || !endDate.HasValue)
            {
                return;
            }

            bool inconsistent = comparisonType == DateComparisonType.Before
                ? endDate.Value <= startDate.Value
                : DateHelper.IsLessThan(endDate.Value, startDate.Value, comparisonType);
            if (inconsistent)
            {
                businessResult.EntitiesRef[entity].PropertiesRef[endPropertyName].Violations.Add(BusinessErrorKinds.Rule.RuleBase, BusinessViolationLevel.Error, message);
            }
        }

        /// <summary>
        /// Two dates in order, as above, with equal dates accepted or not (isEqualityAllowed). The message goes on the end date's
        /// property of the entity, or, when no entity is given, on the result itself.
        /// </summary>
        public static void CheckNullableDateConsistency(DateTime? startDate, DateTime? endDate, object entity, string startPropertyName, string endPropertyName, string message, BusinessResult businessResult, DateComparisonType comparisonType, bool isEqualityAllowed)
        {
            CheckNullableDateConsistency(startDate, endDate, null, entity, startPropertyName, endPropertyName, message, businessResult, comparisonType, isEqualityAllowed);
        }

        /// <summary>
        /// Two dates of two entities in order (the start date on one, the end date on the other), with equal dates accepted or
        /// not. The message goes on both dates' properties (of the entities given), or, when neither is given, on the result itself.
        /// </summary>
        public static void CheckNullableDateConsistency(DateTime? startDate, DateTime? endDate, object startEntity, object endEntity, string startPropertyName, string endPropertyName, string message, BusinessResult businessResult, DateComparisonType comparisonType, bool isEqualityAllowed)
        {
            if (!startDate.HasValue || !endDate.HasValue)
            {
                return;
            }

            int comparison = DateHelper.ComparesDates(endDate, startDate, comparisonType == DateComparisonType.Before ? DateComparisonType.IncludingDate : comparisonType);
            if (comparison > 0 || (comparison == 0 && isEqualityAllowed && comparisonType != DateComparisonType.Before))
            {
                return;
            }

            if (startEntity == null && endEntity == null)
            {
                businessResult.Violations.Add(BusinessErrorKinds.Rule.RuleBase, BusinessViolationLevel.Error, message);
                return;
            }
            if (startEntity != null)
            {
                businessResult.EntitiesRef[startEntity].PropertiesRef[startPropertyName].Violations.Add(BusinessErrorKinds.Rule.RuleBase, BusinessViolationLevel.Error, message);
            }
            if (endEntity != null)
            {
                businessResult.EntitiesRef[endEntity].PropertiesRef[endPropertyName].Violations.Add(BusinessErrorKinds.Rule.RuleBase, BusinessViolationLevel.Error, message);
            }
        }
    }
}
