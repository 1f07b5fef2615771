namespace Lanlavik.PV.Core.Parcels.Plot.InputSpecification
{
    using System.Collections.Generic;
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Parcels.Plot;

    /// <summary>
    /// Rule of Specifications for PlotCollection
    /// </summary>
    public static class PlotSpecificationRule
    {
        /// <summary>
        /// The contract number max length
        /// </summary>
        public static readonly int ContractNumberMaxLength = 20;

        /// <summary>
        /// Checks the specified plot list.
        /// </summary>
        /// <param name="plotSpecifications">The plot specifications</param>
        /// <returns>The BusinessResult</returns>
        public static BusinessResult Check(IEnumerable<PlotSpecification> plotSpecifications)
        {
            // Errors from every specification are collected into this one result, so a caller sees
            // all problems at once rather than only the first.
            BusinessResult businessResult = new BusinessResult();

            // A null sequence is not guarded here and fails on enumeration; an empty sequence
            // yields a result with no errors.
            foreach (var plotSpecification in plotSpecifications)
            {
                // Check input spec id is defined
                if (GuidHelper.IsNullOrEmpty(plotSpecification.SpecificationId))
                {
                    businessResult.AddError(
                        () => plotSpecification.SpecificationId,
                        BusinessErrorKindsPV.FieldRef.Required,
                        "Core.Parcels.Plot.InputSpecification.Message.PlotSpecificationIdRequired");
                }

                // Check contract number max length
                if (!string.IsNullOrEmpty(plotSpecification.ContractNumber) && plotSpecification.ContractNumber.Length > ContractNumberMaxLength)
                {
                    // A null or empty contract number is accepted; only a string longer than 20
                    // characters is an error, and the limit is passed along as a message argument.
                    businessResult.AddError(
                        () => plotSpecification.ContractNumber,
                        BusinessErrorKindsPV.Rule.InvalidLength,
                        "Core.Parcels.Plot.InputSpecification.Message.PlotSpecificationContractNumberLengthError",
                        ContractNumberMaxLength);
                }
            }

            return businessResult;
        }
    }
}
