/*
 * Builds default fertilizer records and validates them, returning each problem as a violation in a
 * BusinessResult. InitializeDefaultValues fills the supply description and one component data set
 * per harvest year. It gives each data set a livestock-origin value that depends on the supply
 * kind. CheckFertilizer chains the required-field checks, including the ones inherited from
 * SupplyRule, the organic-fertilizer consistency check and the unit consistency check into a
 * single result. The static range checks take their upper bound from the component unit, and skip
 * every check when the unit has no known maximum. Small helpers sort supply kinds into mineral or
 * organic and per-mil, and compare N and NH4 content against a reference fertilizer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Globalization;

using Lanlavik.Data;
using Lanlavik.Data.Constants;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    public class FertilizerRule : SupplyRule<Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer>
    {
        #region public methods
        /// <summary>
        /// Initialize default Fertilizer values
        /// </summary>
        /// <param name="imageId"></param>
        /// <param name="lastSupplyKindId"></param>
        public void InitializeDefaultValues(Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer fertilizer, Guid imageId, int lastSupplyKindId, Guid lastUnitId, Guid? farmGroupId, IEnumerable<Guid?> harvestYearIds)
        {
            // This value and the switch below mirror LivestockOriginDefaultValue. Both must change
            // together, or new fertilizers and SetDefaultFertilizerLivestockOrigin will disagree.
            int livestockOriginDefaultValue = 100;
            ParameterHelper.CheckNullParameter(fertilizer, "fertilizer");
            fertilizer.Id = Guid.NewGuid();
            // An existing SupplyDescription is kept and only created when missing, but the fields
            // set below always overwrite its unit, kind, visibility and image.
            fertilizer.SupplyDescription = fertilizer.SupplyDescription ?? new SupplyDescription();
            fertilizer.SupplyDescription.UnitId = lastUnitId;
            fertilizer.SupplyDescription.SupplyKindId = lastSupplyKindId;
            fertilizer.SupplyDescription.IsVisible = 1;
            fertilizer.Description = fertilizer.Description ?? new FertilizerDescription();
            fertilizer.Description.Used = 0;
            fertilizer.Description.FarmGroupId = farmGroupId;
            fertilizer.SupplyDescription.ImageId = imageId;

            // The numeric kind id goes through its text form to reach the SupplyKinds value that
            // drives the default livestock origin.
            SupplyKinds supplyKind = EnumHelperPV.EnumValueOf<SupplyKinds>(fertilizer.SupplyDescription.SupplyKindId.ToString(CultureInfo.CurrentCulture));
            // It stays null for kinds other than the three below, and then no data set description
            // is assigned here.
            decimal? livestockOrigin = null;

            switch (supplyKind)
            {
                case SupplyKinds.OrganicFertilizer:
                case SupplyKinds.SemiSolidManure:
                    livestockOrigin = 0;
                    break;
                case SupplyKinds.LiquidManure:
                    livestockOrigin = livestockOriginDefaultValue;
                    break;
                default:
                    break;
            }

            // One data set is made per entry, and a null entry gives a data set with no harvest
            // year. An empty sequence adds none. A null sequence instead adds a single year-less
            // data set, as in the else branch. Example: two ids for a LiquidManure fertilizer give
            // two data sets, each with LivestockOrigin 100.
            if (harvestYearIds != null)
            {
                foreach (Guid? harvestYearId in harvestYearIds)
                {
                    FertilizerComponentDataSet dataset = new FertilizerComponentDataSet
                    {
                        HarvestYearId = harvestYearId
                    };
                    if (livestockOrigin != null)
                    {
                        dataset.Description = new FertilizerComponentDataSetDescription { LivestockOrigin = livestockOrigin.Value };
                    }
                    // Data sets are appended without clearing the collection, so any already
                    // present on a reused fertilizer remain.
                    fertilizer.ComponentDataSets.Add(dataset);
                }
            }
            else
            {
                FertilizerComponentDataSet dataset = new FertilizerComponentDataSet
                {
                    HarvestYearId = null
                };
                if (livestockOrigin != null)
                {
                    dataset.Description = new FertilizerComponentDataSetDescription { LivestockOrigin = livestockOrigin.Value };
                }
                fertilizer.ComponentDataSets.Add(dataset);
            }
            // These three descriptions are replaced with new empty objects, which discards
            // whatever the instance held before.
            fertilizer.RiskAndSafetyPhrasesDescription = new RiskAndSafetyPhrasesDescription();
            fertilizer.ToxicityDescription = new ToxicityDescription();
            fertilizer.CuadernoInfo = new FertilizerCuadernoInfo();
        }
        /// <summary>
        /// Check that fertilizerComponentDataSetDescription 's properties values are correct
        /// 1 - each property must have absolute value
        /// 2 - each property must be within 0 - 100, if g/100g is selected as unit
        /// 3 - each property must be within 0 - 1000, if kg/m3 is selected as unit
        /// </summary>
        /// <param name="fertilizerComponentDataSetDescription"></param>
        /// <param name="unit"></param>
        /// <param name="violationLevel"></param>
        /// <returns></returns>
        public static BusinessResult CheckFertilizerComponentDataSet(
            FertilizerComponentDataSetDescription fertilizerComponentDataSetDescription,
            FertilizerComponentDataSetUnit unit,
            BusinessViolationLevel violationLevel)
        {
            // The upper bound for most components depends on the unit. C_N, DryMatter,
            // OrganicMatter and LivestockOrigin have fixed bounds whatever the unit is.
            ParameterHelper.CheckNullParameter(fertilizerComponentDataSetDescription, "fertilizerComponentDataSetDescription");
            // value checking
            BusinessResult result = new BusinessResult();
            int unitMaxValue = GetUnitMaxValue(unit);
            // With an unknown unit the method returns an empty result, so even the NH4 check below
            // is skipped.
            if (unitMaxValue == 0)
            {
                return result;
            }
            // Each call gets the shared result to record its own violation, so one call can report
            // several out-of-range components at once.
            ConsistencyRule.CheckNumberRange(fertilizerComponentDataSetDescription.B,               0, unitMaxValue, fertilizerComponentDataSetDescription, "B",                result, violationLevel);
            ConsistencyRule.CheckNumberRange(fertilizerComponentDataSetDescription.C_N,             0, 1000, fertilizerComponentDataSetDescription, "C_N",              result, violationLevel);
            ConsistencyRule.CheckNumberRange(fertilizerComponentDataSetDescription.CaO,             0, unitMaxValue, fertilizerComponentDataSetDescription, "CaO",              result, violationLevel);
            ConsistencyRule.CheckNumberRange(fertilizerComponentDataSetDescription.Co,              0, unitMaxValue, fertilizerComponentDataSetDescription, "Co",               result, violationLevel);
            ConsistencyRule.CheckNumberRange(fertilizerComponentDataSetDescription.Cu,              0, unitMaxValue, fertilizerComponentDataSetDescription, "Cu",               result, violationLevel);
            ConsistencyRule.CheckNumberRange(fertilizerComponentDataSetDescription.DryMatter,       0, 100, fertilizerComponentDataSetDescription, "DryMatter",        result, violationLevel);
            ConsistencyRule.CheckNumberRange(fertilizerComponentDataSetDescription.Fe,              0, unitMaxValue, fertilizerComponentDataSetDescription, "Fe",               result, violationLevel);
            ConsistencyRule.CheckNumberRange(fertilizerComponentDataSetDescription.K2O,             0, unitMaxValue, fertilizerComponentDataSetDescription, "K2O",              result, violationLevel);
            ConsistencyRule.CheckNumberRange(fertilizerComponentDataSetDescription.MgO,             0, unitMaxValue, fertilizerComponentDataSetDescription, "MgO",              result, violationLevel);
            ConsistencyRule.CheckNumberRange(fertilizerComponentDataSetDescription.Mn,              0, unitMaxValue, fertilizerComponentDataSetDescription, "Mn",               result, violationLevel);
            ConsistencyRule.CheckNumberRange(fertilizerComponentDataSetDescription.Mo,              0, unitMaxValue, fertilizerComponentDataSetDescription, "Mo",               result, violationLevel);
            ConsistencyRule.CheckNumberRange(fertilizerComponentDataSetDescription.N,               0, unitMaxValue, fertilizerComponentDataSetDescription, "N",                result, violationLevel);
            ConsistencyRule.CheckNumberRange(fertilizerComponentDataSetDescription.Na2O,            0, unitMaxValue, fertilizerComponentDataSetDescription, "Na2O",             result, violationLevel);
            ConsistencyRule.CheckNumberRange(fertilizerComponentDataSetDescription.OrganicMatter,   0, 100, fertilizerComponentDataSetDescription, "OrganicMatter",    result, violationLevel);
            ConsistencyRule.CheckNumberRange(fertilizerComponentDataSetDescription.P2O5,            0, unitMaxValue, fertilizerComponentDataSetDescription, "P2O5",             result, violationLevel);
            // SO3 is always reported as a warning, whatever violationLevel the caller passes.
            ConsistencyRule.CheckNumberRange(fertilizerComponentDataSetDescription.SO3,             0, unitMaxValue, fertilizerComponentDataSetDescription, "SO3",              result, BusinessViolationLevel.Warning);
            ConsistencyRule.CheckNumberRange(fertilizerComponentDataSetDescription.Zn,              0, unitMaxValue, fertilizerComponentDataSetDescription, "Zn",               result, violationLevel);
            // A null LivestockOrigin is checked as 0, so it always passes.
            ConsistencyRule.CheckNumberRange(fertilizerComponentDataSetDescription.LivestockOrigin ?? 0, 0, 100, fertilizerComponentDataSetDescription, "LivestockOrigin",  result, violationLevel);
            // NH4 must lie between 0 and N. Example: N 5 and NH4 6 is a violation, and NH4 5
            // passes.
            if (fertilizerComponentDataSetDescription.NH4 < 0 || fertilizerComponentDataSetDescription.NH4 > fertilizerComponentDataSetDescription.N)
            {
                result.EntitiesRef[fertilizerComponentDataSetDescription].PropertiesRef["NH4"].Violations.Add(BusinessErrorKinds.Rule.InvalidNumber, violationLevel, "Core.Supply.Fertilizer.Message.NH4RangeError");
            }
            return result;
        }

        /// <summary>
        /// Checks the nitrogen and phosphorus breakdown against the totals the caller passes in n
        /// and p2o5, and COT against the unit maximum. All violations are TechnicalError.
        /// </summary>
        public static BusinessResult CheckCuadernoContentSet(
           CuadernoContentSetDescription cuadernoDescription,
           decimal n, decimal p2o5,
           FertilizerComponentDataSetUnit unit)
        {
            ParameterHelper.CheckNullParameter(cuadernoDescription, "cuadernoDescription");
            // value checking
            BusinessResult result = new BusinessResult();
            int unitMaxValue = GetUnitMaxValue(unit);
            // An unknown unit skips every check here, including the checks against n and p2o5,
            // which do not depend on the unit.
            if (unitMaxValue == 0)
            {
                return result;
            }
            // Each nitrogen form is bounded by n on its own, not by their sum. With n 10, OrganicN
            // 6 and NitricN 6 both pass. These three checks reuse the NH4RangeError message key.
            if (cuadernoDescription.OrganicN < 0 || cuadernoDescription.OrganicN > n)
            {
                result.EntitiesRef[cuadernoDescription].PropertiesRef["OrganicN"].Violations.Add(BusinessErrorKinds.Rule.InvalidNumber, BusinessViolationLevel.TechnicalError, "Core.Supply.Fertilizer.Message.NH4RangeError");
            }
            if (cuadernoDescription.NitricN < 0 || cuadernoDescription.NitricN > n)
            {
                result.EntitiesRef[cuadernoDescription].PropertiesRef["NitricN"].Violations.Add(BusinessErrorKinds.Rule.InvalidNumber, BusinessViolationLevel.TechnicalError, "Core.Supply.Fertilizer.Message.NH4RangeError");
            }
            if (cuadernoDescription.UreaN < 0 || cuadernoDescription.UreaN > n)
            {
                result.EntitiesRef[cuadernoDescription].PropertiesRef["UreaN"].Violations.Add(BusinessErrorKinds.Rule.InvalidNumber, BusinessViolationLevel.TechnicalError, "Core.Supply.Fertilizer.Message.NH4RangeError");
            }
            if (cuadernoDescription.SolubleP2O5 < 0 || cuadernoDescription.SolubleP2O5 > p2o5)
            {
                result.EntitiesRef[cuadernoDescription].PropertiesRef["SolubleP2O5"].Violations.Add(BusinessErrorKinds.Rule.InvalidNumber, BusinessViolationLevel.TechnicalError, "Core.Supply.Fertilizer.Message.SolubleP2O5RangeError");
            }
            ConsistencyRule.CheckNumberRange(cuadernoDescription.COT,               0, unitMaxValue, cuadernoDescription, "COT",              result, BusinessViolationLevel.TechnicalError);
            return result;
        }

        /// <summary>
        /// A unit added to FertilizerComponentDataSetUnit without a case here maps to 0, which
        /// silently disables both range-check methods for it.
        /// </summary>
        private static int GetUnitMaxValue(FertilizerComponentDataSetUnit unit)
        {
            int unitMaxValue = 0;
            // If the unit is kg/100kg, the maximum value is 100.
            // If the unit is kg/m3, the maximum value is 1000.
            // A maximum of 0 means that the maximum value is not known and that nothing should be checked.
            switch (unit)
            {
                case FertilizerComponentDataSetUnit.kgSlashP100kg:
                    unitMaxValue = 100;
                    break;
                case FertilizerComponentDataSetUnit.kgSlashPm3PointfiveSlashha:
                    unitMaxValue = 1000;
                    break;
            }
            return unitMaxValue;
        }

        /// <summary>
        /// Check fertilizer
        /// </summary>
        /// <returns></returns>
        public BusinessResult CheckFertilizer(Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer fertilizer, bool farmgroupRequired, Lanlavik.PV.Common.Right.FarmGroupResourceKind farmGroupResourceKind, bool fertilizerMaterialRequired)
        {
            ParameterHelper.CheckNullParameter(fertilizer, "fertilizer");
            // Description must be non-null because CheckRequiredFields reads
            // Description.FarmGroupId.
            ParameterHelper.CheckNullParameter(fertilizer.Description, "fertilizer.SupplyDescription");

            // The result starts with required-field violations, and the consistency and unit
            // violations are merged into it. Nothing stops early, so every category is reported
            // together.
            BusinessResult result = CheckRequiredFields(fertilizer, farmgroupRequired, farmGroupResourceKind, fertilizerMaterialRequired);
            result.Merge(CheckConsistency(fertilizer));
            result.Merge(CheckUnitsConsistency(fertilizer));
            return result;
        }

        /// <summary>
        /// Check required fields
        /// </summary>
        /// <param name="fertilizer"></param>
        public BusinessResult CheckRequiredFields(Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer fertilizer, bool farmgroupRequired, Lanlavik.PV.Common.Right.FarmGroupResourceKind farmGroupResourceKind, bool fertilizerMaterialRequired)
        {
            BusinessResult result = new BusinessResult();

            // This single-argument call resolves to the overload inherited from SupplyRule, which
            // holds the required-field checks shared by all supplies.
            BusinessResult iNheritedResult = CheckRequiredFields(fertilizer);
            result.Merge(iNheritedResult);
            // A null or empty farm group fails only when the caller requires one.
            if (farmgroupRequired && GuidHelper.IsNullOrEmpty(fertilizer.Description.FarmGroupId))
            {
                // The enum's name goes into the message key, so each resource kind needs its own
                // "Core.Supply.Fertilizer.Message.<name>RequiredError" entry.
                string message = String.Format("Core.Supply.Fertilizer.Message.{0}RequiredError", farmGroupResourceKind);
                // The violation is nested under fertilizer, then Description, then FarmGroupId, so
                // it attaches to the child description's field.
                result.EntitiesRef[fertilizer].PropertiesRef["Description"].EntityChildRef[fertilizer.Description].PropertiesRef["FarmGroupId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.TechnicalError, message);
            }

            if (fertilizerMaterialRequired)
            {
                // CuadernoInfo is dereferenced without a null check. InitializeDefaultValues
                // always creates it.
                if (!fertilizer.CuadernoInfo.FertilizerMaterialId.HasValue)
                {
                    result.EntitiesRef[fertilizer].PropertiesRef["CuadernoInfo"].EntityChildRef[fertilizer.CuadernoInfo].PropertiesRef["FertilizerMaterialId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.TechnicalError, "Core.Supply.Fertilizer.Message.FertilizerMaterialRequiredError");
                }
            }
            return result;
        }

        /// <summary>
        /// Check consistency
        /// </summary>
        /// <param name="fertilizer"></param>
        /// <returns></returns>
        internal static BusinessResult CheckConsistency(Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer fertilizer)
        {
            BusinessResult result = new BusinessResult();

            // Only OrganicFertilizer is checked. Any data set with a livestock origin above 0
            // raises a warning, not an error. A null LivestockOrigin compares false, so it never
            // triggers it. Each data set must have a non-null Description.
            SupplyKinds enumSupplyKind = EnumHelperPV.EnumValueOf<SupplyKinds>(fertilizer.SupplyDescription.SupplyKindId.ToString(CultureInfo.CurrentCulture));
            if (enumSupplyKind == SupplyKinds.OrganicFertilizer)
            {
                var componentsDescriptionWithLivestockOrigin =
                    from c in fertilizer.ComponentDataSets
                    where c.Description.LivestockOrigin > 0
                    select c;

                // New organic fertilizers start with LivestockOrigin 0, so they pass until a user
                // enters a positive origin.
                if (componentsDescriptionWithLivestockOrigin.Any())
                {
                    result.AddWarning(() => fertilizer.SupplyDescription.SupplyKindId, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Supply.Fertilizer.Message.OrgAmendmentAndFertilizerWithLivestockOriginError");
                }
            }

            return result;
        }

        /// <summary>
        /// A kind is mineral only if it is one of the five kinds in MineralSupplyKinds.
        /// </summary>
        public static bool IsMineralSupply(int supplyKindId)
        {
            bool isMineral = false;

            SupplyKinds sk = EnumHelperPV.EnumValueOf<SupplyKinds>(supplyKindId.ToString());
            if (MineralSupplyKinds.Contains(sk))
            {
                isMineral = true;
            }

            return isMineral;
        }

        private static readonly List<SupplyKinds> MineralSupplyKinds = new List<SupplyKinds>()
        {
            SupplyKinds.WastePower,
            SupplyKinds.MineralFertilizer,
            SupplyKinds.PowderCalcium,
            SupplyKinds.Lime,
            SupplyKinds.SulphuricCalcium
        };

        /// <summary>
        /// Every kind outside the mineral list counts as organic, including any kind added to
        /// SupplyKinds later.
        /// </summary>
        public static bool IsOrganicSupply(int supplyKindId)
        {
            return !IsMineralSupply(supplyKindId);
        }

        /// <summary>
        /// Only SemiSolidManure and LiquidManure are per-mil.
        /// </summary>
        public bool IsPermilSupply(int supplyKindId)
        {
            bool isPermil = false;

            SupplyKinds sk = EnumHelperPV.EnumValueOf<SupplyKinds>(supplyKindId.ToString(CultureInfo.InvariantCulture));
            if (sk == SupplyKinds.SemiSolidManure || sk == SupplyKinds.LiquidManure)
            {
                isPermil = true;
            }

            return isPermil;
        }

        /// <summary>
        /// Check if fertilizer has a N value consistent with ref fertilizer 
        /// If one the N content of a fertilizer is different than 0, all fertilizer must have a non nil N content
        /// </summary>
        /// <param name="fertilizer"></param>
        /// <param name="refFertilizer"></param>
        /// <returns></returns>
        public static bool HasFertilizerNTotal(LookupSupply fertilizer, LookupSupply refFertilizer)
        {
            // Defaults to true, so a null reference, or a reference with zero N, always passes.
            // Example: reference N 3 and fertilizer N 0 gives false, and fertilizer N 0.5 gives
            // true.
            bool hasFertilizerNTotal = true;

            if (refFertilizer != null)
            {
                if (refFertilizer.FertilizerComponentDataSet.Description.N > 0 && fertilizer.FertilizerComponentDataSet.Description.N == 0)
                {
                    hasFertilizerNTotal = false;
                }
            }

            return hasFertilizerNTotal;
        }

        /// <summary>
        /// Check if fertilizer has a NH4-Ammoniacal N value consistent with ref fertilizer 
        /// If one the N-amm. content of a fertilizer is different than 0, all fertilizer must have a non nil N-amm. content
        /// </summary>
        /// <param name="fertilizer"></param>
        /// <param name="refFertilizer"></param>
        /// <returns></returns>
        public static bool HasFertilizerNH4(LookupSupply fertilizer, LookupSupply refFertilizer)
        {
            // Uses the same rule as HasFertilizerNTotal, applied to NH4. A null reference, or one
            // with zero NH4, always passes.
            bool hasFertilizerNH4 = true;

            if (refFertilizer != null)
            {
                if (refFertilizer.FertilizerComponentDataSet.Description.NH4 > 0 && fertilizer.FertilizerComponentDataSet.Description.NH4 == 0)
                {
                    hasFertilizerNH4 = false;
                }
            }

            return hasFertilizerNH4;
        }

        /// <summary>
        /// Check if fertilizer has component values
        /// </summary>
        /// <param name="fertilizer"></param>
        /// <returns></returns>
        public static bool HasFertilizerComponentValues(Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer fertilizer)
        {
            // Returns true on the first data set with any non-zero component, negative values
            // included. An empty collection, or all zeros, gives false.
            foreach (FertilizerComponentDataSet componentDataset in fertilizer.ComponentDataSets)
            {
                if (componentDataset.Description.B != 0
                 || componentDataset.Description.CaO != 0
                 || componentDataset.Description.Co != 0
                 || componentDataset.Description.Cu != 0
                 || componentDataset.Description.C_N != 0
                 || componentDataset.Description.DryMatter != 0
                 || componentDataset.Description.Fe != 0
                 || componentDataset.Description.K2O != 0
                 || componentDataset.Description.MgO != 0
                 || componentDataset.Description.Mn != 0
                 || componentDataset.Description.Mo != 0
                 || componentDataset.Description.N != 0
                 || componentDataset.Description.Na2O != 0
                 || componentDataset.Description.NH4 != 0
                 || componentDataset.Description.OrganicMatter != 0
                 || componentDataset.Description.P2O5 != 0
                 || (componentDataset.Description.LivestockOrigin ?? 0) != 0
                 || componentDataset.Description.SO3 != 0
                 || componentDataset.Description.Zn != 0
                 )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// LiquidManure defaults to 100, OrganicFertilizer and SemiSolidManure to 0, and every
        /// other kind to null, meaning no default.
        /// </summary>
        public static decimal? LivestockOriginDefaultValue(SupplyKinds kind)
        {
            int livestockOriginDefaultValue = 100;
            switch (kind)
            {
                case SupplyKinds.OrganicFertilizer:
                case SupplyKinds.SemiSolidManure:
                    return 0;
                case SupplyKinds.LiquidManure:
                    return livestockOriginDefaultValue;
                default:
                    return null;
            }
        }

        public static void SetDefaultFertilizerLivestockOrigin(Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer fertilizer)
        {
            // For kinds without a default the method leaves existing values untouched. Otherwise
            // it overwrites every data set's LivestockOrigin, even one the user entered. Example:
            // a LiquidManure fertilizer ends with 100 in every data set.
            decimal? defaultLivestockOrigin = LivestockOriginDefaultValue(EnumHelperPV.EnumValueOf<SupplyKinds>(fertilizer.SupplyDescription.SupplyKindId.ToString()));
            if (defaultLivestockOrigin == null)
            {
                return;
            }
            foreach (Lanlavik.PV.Common.Supply.Fertilizer.FertilizerComponentDataSet componentDataset in fertilizer.ComponentDataSets)
            {
                componentDataset.Description.LivestockOrigin = defaultLivestockOrigin;
            }
        }

        #endregion
    }
}
