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
        public static void CheckNumberRange(decimal value, decimal minValue, decimal maxValue, object entity, string propertyName, BusinessResult businessResult)
        {
            CheckNumberRange(value, minValue, maxValue, entity, propertyName, businessResult, BusinessViolationLevel.Error);
        }

        public static void CheckNumberRange(decimal value, decimal minValue, decimal maxValue, object entity, string propertyName, BusinessResult businessResult, BusinessViolationLevel violationLevel)
        {
            if (value < minValue || value > maxValue)
            {
                businessResult.EntitiesRef[entity].PropertiesRef[propertyName].Violations.Add(BusinessErrorKinds.Rule.InvalidNumber, violationLevel);
            }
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
    }
}
