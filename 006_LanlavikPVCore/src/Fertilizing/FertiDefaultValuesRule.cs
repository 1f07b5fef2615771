using Lanlavik.Data;
using Lanlavik.PV.Common.Fertilizing;
using System.Linq.Expressions;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Represents a class of rules concerning plot fertilizing result rules
    /// </summary>
    public static class FertiDefaultValuesRule
    {
        /// <summary>
        /// Set default values for FertiDefaultValues
        /// </summary>
        /// <param name="fertiDefaultValues">fertiDefaultValues to initialize</param>
        /// <param name="harvestYearId">harvestYearId</param>
        /// <param name="countryCode">countryCode</param>
        public static void SetDefaultValues(FertiDefaultValues fertiDefaultValues, System.Guid harvestYearId, string countryCode)
        {
            // A new id is assigned on every call, so this must run only for new records.
            fertiDefaultValues.Id = System.Guid.NewGuid();

            // A fresh empty Pluvio replaces any existing one.
            fertiDefaultValues.Pluvio = new FertiPlotPluvio();
            fertiDefaultValues.HarvestYearId = harvestYearId;
            fertiDefaultValues.CountryCode = countryCode;
        }

        /// <summary>
        /// Check that all FertiDefaultValues fields required are correctly set (no empty, equals default...)
        /// </summary>
        /// <param name="fertiDefaultValues">FertiDefaultValues to check required fields</param>
        /// <returns>business result</returns>
        public static BusinessResult CheckRequiredFields(FertiDefaultValues fertiDefaultValues)
        {
            BusinessResult businessResult = new BusinessResult();

            // Only the level-2 region code is required; the lambda names the property that the
            // error is attached to.
            if (string.IsNullOrEmpty(fertiDefaultValues.RegionLevel2Code))
            {
                businessResult.AddError<string>(() => fertiDefaultValues.RegionLevel2Code,
                    BusinessErrorKindsPV.FieldRef.Required, "Core.Fertilizing.FertiDefaultValues.Message.DepartmentRequired");
            }

            return businessResult;
        }
    }
}
