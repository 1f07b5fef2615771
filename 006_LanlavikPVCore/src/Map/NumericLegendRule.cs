using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Business rule for the numeric legends (the intervals a numeric variable of the map is drawn by).
    /// </summary>
    public static class NumericLegendRule
    {
        /// <summary>
        /// Checks a numeric legend before it is kept: its increment must be above zero and its minimum below its maximum.
        /// </summary>
        public static BusinessResult CheckNumericLegend(NumericLegendSettings numericLegend)
        {
            BusinessResult result = new BusinessResult();
            if (numericLegend.Increment <= 0)
            {
                result.AddError(() => numericLegend.Increment, BusinessErrorKinds.FieldRef.Required, "Core.Map.Representation.NumericLegend.Message.IncrementRequired");
            }
            if (numericLegend.Min >= numericLegend.Max)
            {
                result.AddError(() => numericLegend.Min, BusinessErrorKinds.FieldRef.InputFormat, "Core.Map.Representation.NumericLegend.Message.MinNotBelowMax");
                result.AddError(() => numericLegend.Max, BusinessErrorKinds.FieldRef.InputFormat, "Core.Map.Representation.NumericLegend.Message.MinNotBelowMax");
            }
            return result;
        }
    }
}
