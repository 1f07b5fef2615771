/*
 * Gives a new active substance its default values and checks its required fields. The defaults
 * leave Name unset and Code empty, so a new substance fails CheckRequiredFields until a name is
 * entered, and also until a code is entered when it is checked as referential data.
 */
using System;
using System.Linq.Expressions;

using Lanlavik.Data;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.PV.Common;
using Lanlavik.Data.Constants;

namespace Lanlavik.PV.Core.Supply.ActiveSubstance
{
    public static class ActiveSubstanceRule
    {
        #region public methods
        /// <summary>
        /// Initialize default values
        /// </summary>
        public static void InitializeDefaultValues(Lanlavik.PV.Common.Supply.ActiveSubstance.ActiveSubstance activeSubstance, Guid unitId)
        {
            ParameterHelper.CheckNullParameter(activeSubstance, "activeSubstance");

            activeSubstance.Id = System.Guid.NewGuid();
            // An empty Code passes the check when isReferentialData is false and fails it when it
            // is true.
            activeSubstance.Code = string.Empty;
            activeSubstance.MaxPlotQuantity = 0m;
            // The quantity starts at zero, but its unit is set from the caller, so the unit is
            // never left empty.
            activeSubstance.MaxPlotQuantityUnitId = unitId;
            // A new, empty ceilings collection lets ActiveSubstanceCeilingRule.CheckRequiredFields
            // loop over it without a null check.
            activeSubstance.Ceilings = new ActiveSubstanceCeilingCollection();
        }

        /// <summary>
        /// Check required field
        /// </summary>
        /// <param name="activeSubstance"></param>
        /// <param name="isReferentialData"></param>
        public static BusinessResult CheckRequiredFields(Lanlavik.PV.Common.Supply.ActiveSubstance.ActiveSubstance activeSubstance, bool isReferentialData)
        {
            ParameterHelper.CheckNullParameter(activeSubstance, "activeSubstance");

            BusinessResult result = new BusinessResult();

            // Name is required in every case, and an empty string counts as missing, the same as
            // null.
            if (String.IsNullOrEmpty(activeSubstance.Name))
            {
                result.AddError(() => activeSubstance.Name, BusinessErrorKindsPV.FieldRef.Required, "Core.Supply.ActiveSubstance.Message.ActiveSubstanceNameRequiredError");
            }

            // Code is required only for referential data. Other substances may keep the empty Code
            // set at initialization.
            if (isReferentialData && String.IsNullOrEmpty(activeSubstance.Code))
            {
                result.AddError(() => activeSubstance.Code, BusinessErrorKindsPV.FieldRef.Required, "Core.Supply.ActiveSubstance.Message.ActiveSubstanceCodeRequiredError");
            }

            return result;
        }
        #endregion
    }
}
