namespace Lanlavik.PV.Core.Advice
{
    using System;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Advice;
    using static Lanlavik.Data.BusinessErrorKinds;

    /// <summary>
    /// Entity specific rules for advice
    /// </summary>
    public static class AdviceRule
    {
        /// <summary>
        /// Convert the area into Reference unit
        /// </summary>
        /// <param name="area">The area</param>
        /// <returns>The converted area</returns>
        public static decimal ConvertAreaToReferenceUnit(decimal area)
        {
            decimal result;

            // One input area unit equals 10,000 reference units, so 2.5 becomes 25,000.
            result = area * 10000m;

            return result;
        }

        /// <summary>
        /// Convert the weight into reference unit
        /// </summary>
        /// <param name="weight">The weight</param>
        /// <returns>Converted weight</returns>
        public static decimal ConvertWeightToReferenceUnit(decimal weight)
        {
            decimal result;

            // One input weight unit equals 1,000 reference units, so 3 becomes 3,000.
            result = weight * 1000m;

            return result;
        }

        /// <summary>
        /// Convert object yield into the reference unit
        /// </summary>
        /// <param name="objectifYield">Object yield to convert</param>
        /// <returns>The result</returns>
        public static decimal ConvertObjectiveYieldToReferenceUnit(decimal objectifYield)
        {
            decimal result;

            // The objective yield is divided by ten: 80 becomes 8.
            result = objectifYield * 0.1m;

            return result;
        }

        /// <summary>
        /// Close an advice
        /// </summary>
        /// <param name="advice">The advice</param>
        /// <param name="thirdId">Third identifier</param>
        public static void CloseAdvice(Common.Advice.Advice advice, Guid thirdId)
        {
            // The flags are bytes, so Convert.ToByte stores true as 1 and false as 0.
            advice.IsClosed = Convert.ToByte(true);
            advice.ClosingDate = System.DateTime.Today;
            // Closing always publishes the advice, whatever its earlier state.
            advice.IsPublished = Convert.ToByte(true);
            // The third given here is recorded on the advice, replacing any earlier value.
            advice.ThirdId = thirdId;
        }

        public static void UncloseAdvice(
            Common.Advice.Advice advice, 
            CustomerKind customerKind, 
            ThirdUserKind thirdUserKind)
        {
            advice.IsClosed = Convert.ToByte(false);

            // The closing date is cleared so that a reopened advice carries no closing date from
            // before.
            advice.ClosingDate = null;

            // Only this combination of customer kind and third user kind unpublishes the advice on
            // reopening. Every other combination leaves it published.
            if (customerKind == CustomerKind.Lanlavik && thirdUserKind == ThirdUserKind.Customer)
            {
                advice.IsPublished = Convert.ToByte(false);
            }
            else
            {
                advice.IsPublished = Convert.ToByte(true);
            }
        }
    }
}
