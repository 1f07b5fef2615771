/*
 * Validates and initializes targets. The checks cover the name, the target kind and, when the
 * calling function is a creation, an EDI code. Initialization assigns a Guid, visibility and an
 * empty TargetCuadernoInfo.
 */
using System;

using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.List.Target
{
    public class TargetRule
    {
        /// <summary>
        /// businessResult is indexed directly, with no null replacement, so callers must pass one.
        /// </summary>
        public void CheckRequiredTargetFields(Lanlavik.PV.Common.List.Target.Target target, Function lanlavikModeFunction, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(target, "target");
            if (string.IsNullOrEmpty(target.Name))
            {
                businessResult.EntitiesRef[target].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.ModifyInput, "Core.List.Target.Message.TargetNameRequired");
            }
            // A TargetKindId of zero is treated as unset.
            if (target.TargetKindId == 0)
            {
                businessResult.EntitiesRef[target].PropertiesRef["TargetKindId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.ModifyInput, "Core.List.Target.Message.TargetKindCodeRequired");
            }
            // The EDI code is required only on creation. With a null function, or any RightType
            // other than Create, an empty EDICode passes.
            if (lanlavikModeFunction != null && lanlavikModeFunction.RightType == RightType.Create && string.IsNullOrEmpty(target.EDICode))
            {
                businessResult.EntitiesRef[target].PropertiesRef["EDICode"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.ModifyInput, "Core.List.Target.Message.EDICodeRequired");
            }
        }

        public void InitializeTargetDefaultValues(Lanlavik.PV.Common.List.Target.Target newTarget, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(newTarget, "newTarget");
            newTarget.Id = Guid.NewGuid();
            newTarget.IsVisible = 1;
            // The cuaderno info starts as a new object instead of null.
            newTarget.CuadernoInfo = new TargetCuadernoInfo();
        }
    }
}
