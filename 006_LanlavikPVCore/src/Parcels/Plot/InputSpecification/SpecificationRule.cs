namespace Lanlavik.PV.Core.Parcels.Plot.InputSpecification
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Fertilizing.FertiCeiling;
    using Lanlavik.PV.Common.Parcels;
    using Lanlavik.PV.Common.Parcels.Plot.Specification;

    /// <summary>
    /// Rule of Specification
    /// </summary>
    public static class SpecificationRule
    {
        /// <summary>
        /// Initializes the specification default values.
        /// </summary>
        /// <param name="specification">the specification to initialize</param>
        /// <param name="companyIds">the company Ids</param>
        public static void InitializeSpecificationDefaultValues(Specification specification, List<Guid> companyIds)
        {
            // The null check comes first because every following line writes to the specification.
            ParameterHelper.CheckNullParameter(specification, nameof(specification));

            // Each call assigns a fresh identifier, so calling this on an existing specification
            // replaces its identity.
            specification.Id = Guid.NewGuid();

            // The sub-collections and child objects are replaced with new empty instances, so any
            // previous content is discarded.
            specification.ActiveSubstanceRestrictions = new ActiveSubstanceRestrictionCollection();
            specification.FertiCeiling = new FertiCeiling();
            specification.CollabPlatform = new CollabPlatform();
            specification.SpecificationParcelCreateMode = SpecificationParcelCreateMode.KeepCreationAfterValidation;
            specification.IsVisible = true;

            // Spec is created so there are no excluded crops, initialized with an empty List
            specification.ExcludedCrops = new List<ExcludedCrop>();

            // If there is only one company at the opening of Specification general infos screen
            if (companyIds != null && companyIds.Count == 1)
            {
                // Set company Id
                specification.CompanyId = companyIds.First();
            }
        }

        /// <summary>
        /// Checks the specification.
        /// </summary>
        /// <param name="specification">The specification.</param>
        /// <returns>The Business Result</returns>
        public static BusinessResult CheckSpecification(Specification specification)
        {
            ParameterHelper.CheckNullParameter(specification, nameof(specification));

            BusinessResult result = new BusinessResult();

            // A name made only of whitespace counts as missing, the same as null or empty.
            if (string.IsNullOrWhiteSpace(specification.Name))
            {
                result.AddError(() => specification.Name, BusinessErrorKindsPV.FieldRef.Required, "Core.Parcels.Plot.InputSpecification.Message.SpecificationNameRequired");
            }

            return result;
        }
    }
}
