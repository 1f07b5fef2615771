using Lanlavik.Data;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Consistency checks shared by the rules: a number within its bounds. A value out of its bounds gets a violation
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
    }
}
