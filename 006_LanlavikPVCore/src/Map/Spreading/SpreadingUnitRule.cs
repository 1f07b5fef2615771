using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.IC.Common;
using Lanlavik.PV.Common.Map.Spreading;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Business rule for <see cref="SpreadingUnit"/>
    /// </summary>
    public static class SpreadingUnitRule
    {
        /// <summary>
        /// Initializes <see cref="SpreadingUnit"/> with default values.
        /// </summary>
        /// <param name="spreadingUnit">The <see cref="SpreadingUnit"/> to initialize.</param>
        /// <param name="farmId">The <see cref="IC.Common.Entities.Farm"/> id.</param>
        public static void InitializeDefaultValues(SpreadingUnit spreadingUnit, Guid farmId)
        {
            spreadingUnit.Id = Guid.NewGuid();
            spreadingUnit.FarmId = farmId;
            spreadingUnit.Comment = string.Empty;
            spreadingUnit.Ability = SpreadingAbilities.Enabled;
            spreadingUnit.GrassingGap = false;
            spreadingUnit.SPESpreadingSurfaces = new List<SPESpreadingSurface>();
        }

        /// <summary>
        /// Checks that all field of the given <see cref="SpreadingUnit"/> are filled.
        /// </summary>
        /// <param name="spreadingUnit">The <see cref="SpreadingUnit"/> to check.</param>
        /// <param name="businessResult">The <see cref="BusinessResult"/> reference. </param>
        public static void CheckSpreadingUnit(SpreadingUnit spreadingUnit, BusinessResult businessResult)
        {
            // For a null unit only the required-unit error is added, and the other checks are
            // skipped.
            if (spreadingUnit == null)
            {
                businessResult.AddError(() => spreadingUnit, BusinessErrorKinds.EntityRef.EntityRefBase, "Core.Map.Spreading.SpreadingUnit.RequiredSpreadingUnit");
                return;
            }
            // A whitespace-only name passes this check.
            if (string.IsNullOrEmpty(spreadingUnit.Name) == true)
            {
                businessResult.AddError(() => spreadingUnit.Name, Data.BusinessErrorKinds.FieldRef.Required, "Core.Map.Spreading.Message.SpreadingUnitNameRequired");
            }
            if (GuidHelper.IsNullOrEmpty(spreadingUnit.FarmId) == true)
            {
                businessResult.AddError(() => spreadingUnit.FarmId, BusinessErrorKinds.FieldRef.Required, "Core.Map.Spreading.Message.SpreadingUnitFarmIdRequired");
            }
            // Zero or negative surfaces are treated as missing.
            if (spreadingUnit.Surface <= 0)
            {
                businessResult.AddError(() => spreadingUnit.Surface, BusinessErrorKinds.FieldRef.Required, "Core.Map.Spreading.Message.SpreadingUnitSurfaceRequired");
            }
            if (spreadingUnit.PlanSurface <= 0)
            {
                businessResult.AddError(() => spreadingUnit.PlanSurface, BusinessErrorKinds.FieldRef.Required, "Core.Map.Spreading.Message.SpreadingUnitPlanSurfaceRequired");
            }
        }
    }
}
