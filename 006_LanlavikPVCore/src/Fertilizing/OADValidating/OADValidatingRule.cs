using Lanlavik.PV.Common.Fertilizing;
using System;
using OADValidatingEntity = Lanlavik.PV.Common.Fertilizing.OADValidating;

namespace Lanlavik.PV.Core.Fertilizing.OADValidating
{
    /// <summary>
    /// Rules for OAD validating
    /// </summary>
    public static class OADValidatingRule
    {
        /// <summary>
        /// Init the entity OAD Validating with the filter informations.
        /// </summary>
        /// <param name="filter">The required filter.</param>
        /// <param name="companyLaborId">The ID of the labor of validating.</param>
        /// <returns>The OAD validating updated with the filter.</returns>
        public static OADValidatingEntity InitOADValidating(OADValidatingFilter filter, Guid companyLaborId)
        {
            // ValidatingDateFull takes local server time from DateTime.Now, while maintenance
            // OrderDate uses UTC. Keep the two apart when comparing dates. The filter must not be
            // null, since its fields are read directly.
            return new OADValidatingEntity
            {
                FarmId = filter.FarmId,
                HarvestYearId = filter.HarvestYearId,
                OADValidateFertilizingKind = filter.OADValidateFertilizingKind,
                ValidatingDateFull = DateTime.Now,
                ThirdId = companyLaborId
            };
        }
    }
}
