/*
 * Sets up and validates the fertilization ceilings of a plot specification, and formats intake
 * doses against a ceiling. InitializeFertiCeilingDefaultValues gives a ceiling a new Id and one
 * default crop group. That group is built by CreateDefaultFertiCeilingCropGroup, which calls
 * InitializeFertiCeilingCropGroupDefaultValues. CheckFertiCeiling walks the crop groups and
 * gathers every problem into one BusinessResult, using the two private predicates for the value
 * rule and the calculation-mode rule. The last two methods compare a decimal dose with an optional
 * integer ceiling.
 */
using System;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing.FertiCeiling;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public static class FertiCeilingRule
    {
        /// <summary>
        /// Overwrites Id and replaces any existing crop group collection with a new one. Calling
        /// this on a loaded ceiling therefore discards its groups, and the ceiling ends up with
        /// exactly one group and an empty Name.
        /// </summary>
        public static void InitializeFertiCeilingDefaultValues(FertiCeiling fertiCeiling, Guid specificationId)
        {
            ParameterHelper.CheckNullParameter(fertiCeiling, "fertiCeiling");

            fertiCeiling.Id = Guid.NewGuid();
            fertiCeiling.SpecificationId = specificationId;
            fertiCeiling.FertiCeilingCropGroups = new FertiCeilingCropGroupCollection();

            fertiCeiling.FertiCeilingCropGroups.Add(CreateDefaultFertiCeilingCropGroup());
            fertiCeiling.Name = string.Empty;
        }

        public static FertiCeilingCropGroup CreateDefaultFertiCeilingCropGroup()
        {
            var fertiCeilingCropGroup = new FertiCeilingCropGroup();

            InitializeFertiCeilingCropGroupDefaultValues(fertiCeilingCropGroup);

            // The default group's name is read from the application resources by key, not set as a
            // literal.
            fertiCeilingCropGroup.Name = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputSpecification.InputSpecificationForm.AllCrops");

            return fertiCeilingCropGroup;
        }

        public static void InitializeFertiCeilingCropGroupDefaultValues(FertiCeilingCropGroup fertiCeilingCropGroup)
        {
            ParameterHelper.CheckNullParameter(fertiCeilingCropGroup, "fertiCeilingCropGroup");

            fertiCeilingCropGroup.Id = Guid.NewGuid();
        }

        /// <summary>
        /// Collects all errors rather than stopping at the first, so an empty result means the
        /// ceiling passed. When FertiCeilingCropGroups is null, nothing is checked and the result
        /// stays empty.
        /// </summary>
        public static BusinessResult CheckFertiCeiling(FertiCeiling fertiCeiling)
        {
            ParameterHelper.CheckNullParameter(fertiCeiling, "fertiCeiling");
            var result = new BusinessResult();

            bool isMissingCalculMode = false;
            if (fertiCeiling.FertiCeilingCropGroups != null)
            {
                //At least one fertiCeilingGroup must be set for whole plot crop 
                if (fertiCeiling.IsCropCeiling == 1 && fertiCeiling.FertiCeilingCropGroups.Count == 0)
                {
                    result.AddError(() => fertiCeiling, BusinessErrorKindsPV.FieldRef.Required, "Core.Parcels.Plot.InputSpecification.Message.FertiCeilingCropGroupAtLeastOneCropRequired");
                }

                // The crop rule applies only when IsCropCeiling is 1, while the value and mode
                // rules apply to every group. Example: IsCropCeiling 1 and a group with no
                // CropIds, no values, mode 0 and pasture return not included gives one error on
                // Name and no other.
                foreach (var cropGroup in fertiCeiling.FertiCeilingCropGroups)
                {
                    //If the plot is CropCycle (instead of ThisCrop), every cropGroup must have at least one crop
                    if (fertiCeiling.IsCropCeiling == 1)
                    {
                        if (cropGroup.CropIds == null || cropGroup.CropIds.Count == 0)
                        {
                            result.AddError(() => cropGroup.Name, BusinessErrorKindsPV.FieldRef.Required, "Core.Parcels.Plot.InputSpecification.Message.FertiCeilingCropGroupAtLeastOneCropRequired");
                        }
                    }

                    //Every cropGroup must have at least one ceiling value
                    if (!HasFertiCeilingCropGroupAtLeastOneElement(fertiCeiling, cropGroup))
                    {
                        result.AddError(() => cropGroup.OrganicN, BusinessErrorKindsPV.FieldRef.Required, "Core.Parcels.Plot.InputSpecification.Message.FertiCeilingCropGroupAtLeastOneElementRequired");
                    }

                    // Only a flag is set here, so the mode error is added once on the ceiling
                    // however many groups lack a mode.
                    if (!HasFertiCeilingCalculMode(fertiCeiling, cropGroup))
                    {
                        isMissingCalculMode = true;
                    }
                }

                //Mineral fertilizers calcul mode must be set only if cropGroup has minerale N, P or K
                if (isMissingCalculMode)
                {
                    result.AddError(() => fertiCeiling.FertiCeilingCalculModeId, BusinessErrorKindsPV.FieldRef.Required, "Core.Parcels.Plot.InputSpecification.Message.FertiCeilingCalculModeRequired");
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true when the group needs no mode or when a non-zero mode is set. A group needs
        /// no mode only if all nine values are null, it has no crops and IsPastureReturnIncluded is
        /// not 1. Example: mode 0 with only MineralN set returns false, and the same group with any
        /// non-zero mode returns true.
        /// </summary>
        private static bool HasFertiCeilingCalculMode(FertiCeiling fertiCeiling, FertiCeilingCropGroup cropGroup)
        {
            //If no manure or rest of crop culture, CalculMode is not checked
            if (cropGroup.MineralN == null
                && cropGroup.MineralP == null
                && cropGroup.MineralK == null
                && cropGroup.OrganicN == null
                && cropGroup.OrganicP == null
                && cropGroup.OrganicK == null
                && cropGroup.TotalN == null
                && cropGroup.TotalP == null
                && cropGroup.TotalK == null
                && (cropGroup.CropIds == null || cropGroup.CropIds.Count <= 0)
                && fertiCeiling.IsPastureReturnIncluded != 1)
            {
                return true;
            }

            //Mineral fertilizers calcul mode must be set only if cropGroup has minerale N, P or K
            if (fertiCeiling.FertiCeilingCalculModeId != 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// With mode 0 and pasture return not included, every group passes, even one with no
        /// values. Otherwise at least one of the nine values must be non-null. Example: mode 0,
        /// IsPastureReturnIncluded 1 and all values null returns false; the mode check then also
        /// fails for that group.
        /// </summary>
        private static bool HasFertiCeilingCropGroupAtLeastOneElement(FertiCeiling fertiCeiling, FertiCeilingCropGroup cropGroup)
        {
            if (fertiCeiling.FertiCeilingCalculModeId == 0 && fertiCeiling.IsPastureReturnIncluded != 1)
            {
                return true;
            }

            if (cropGroup.MineralN != null
                || cropGroup.MineralP != null
                || cropGroup.MineralK != null
                || cropGroup.OrganicN != null
                || cropGroup.OrganicP != null
                || cropGroup.OrganicK != null
                || cropGroup.TotalN != null
                || cropGroup.TotalP != null
                || cropGroup.TotalK != null)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Produces the dose, then the resource separator, then the ceiling. The dose uses the
        /// current culture, so 120.5 and 150 under a comma-decimal culture give "120,5", the
        /// separator, then "150". A null ceiling gives an empty label rather than the dose alone.
        /// </summary>
        public static string GetIntakeFertiCeiling(int? fertiCeilingValue, decimal intakeDose)
        {
            string fertiCeilingLabel;
            if (fertiCeilingValue != null)
            {
                fertiCeilingLabel = intakeDose.ToString(CultureInfo.CurrentCulture) + ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputSpecification.Message.Separator") + fertiCeilingValue;
            }
            else
            {
                fertiCeilingLabel = String.Empty;
            }

            return fertiCeilingLabel;
        }

        /// <summary>
        /// The comparison is strict: a dose of 150 against a ceiling of 150 returns false and 150.1
        /// returns true. A null ceiling is never exceeded.
        /// </summary>
        public static bool IsExceededIntakeDose(int? fertiCeilingValue, decimal intakeDose)
        {
            return fertiCeilingValue != null && intakeDose > fertiCeilingValue.Value;
        }
    }
}
