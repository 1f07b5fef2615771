/*
 * Sets up and validates the crop ceilings attached to an active substance. InitializeDefaultValues
 * gives a new ceiling its identity and an empty crop. CheckRequiredFields then reports a missing
 * crop and any crop already used by another ceiling of the same substance.
 */
using System;
using System.Linq.Expressions;

using Lanlavik.Data;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.PV.Common;
using Lanlavik.Data.Constants;

namespace Lanlavik.PV.Core.Supply.ActiveSubstance
{
    public static class ActiveSubstanceCeilingRule
    {
        #region public methods
        /// <summary>
        /// Initialize default values
        /// </summary>
        public static void InitializeDefaultValues(ActiveSubstanceCeiling activeSubstanceCeiling)
        {
            ParameterHelper.CheckNullParameter(activeSubstanceCeiling, "activeSubstanceCeiling");

            // The fresh Id is what lets CheckRequiredFields skip this ceiling when it is already
            // in activeSubstance.Ceilings, so it is not compared with itself.
            activeSubstanceCeiling.Id = System.Guid.NewGuid();            
            // CropId starts as null, so the HasValue check in CheckRequiredFields reports it
            // as required until a crop is chosen.
            activeSubstanceCeiling.CropId = null;
        }

        /// <summary>
        /// Check required field
        /// </summary>
        /// <param name="activeSubstanceCeiling"></param>
        /// <param name="activeSubstance"></param>
        public static BusinessResult CheckRequiredFields(ActiveSubstanceCeiling activeSubstanceCeiling, Lanlavik.PV.Common.Supply.ActiveSubstance.ActiveSubstance activeSubstance)
        {
            ParameterHelper.CheckNullParameter(activeSubstanceCeiling, "activeSubstanceCeiling");

            BusinessResult result = new BusinessResult();

            if(!activeSubstanceCeiling.CropId.HasValue)
            {
                result.AddError(() => activeSubstanceCeiling.CropId, BusinessErrorKindsPV.FieldRef.Required, "Core.Supply.ActiveSubstance.Message.ActiveSubstanceCeilingCropRequiredError");                                
            }

            // activeSubstance is dereferenced here without a null check, so callers must always
            // pass the owning substance.
            foreach (ActiveSubstanceCeiling aux in activeSubstance.Ceilings)
            {
                // Nullable Guid equality treats two nulls as equal. A ceiling with no crop,
                // checked against another crop-less ceiling, gets both the Required error and a
                // Unicity error.
                if (aux.Id != activeSubstanceCeiling.Id && aux.CropId == activeSubstanceCeiling.CropId)
                {
                    // One Unicity error is added per matching ceiling. With two other ceilings on
                    // the same crop, the result holds two identical errors.
                    result.AddError(() => activeSubstanceCeiling.CropId, BusinessErrorKindsPV.FieldRef.Unicity, "Core.Supply.ActiveSubstance.Message.ActiveSubstanceCeilingsUnicity");
                }
            }

            return result;
        }
        #endregion
    }
}
