/*
 * Initializes and validates motivation records: a new one gets a Guid and is made visible, and a
 * null or empty Name produces a ModifyInput violation.
 */
using System;

using Lanlavik.Data;
using Lanlavik.Data.Internal;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Motivation;

namespace Lanlavik.PV.Core.List.Motivation
{
    public class MotivationRule
    {
        public void InitializeDefaultValues(Lanlavik.PV.Common.List.Motivation.Motivation newMotivation, BusinessResult businessResult)
        {
            // A null motivation is left alone, and businessResult is not used here.
            if (newMotivation != null)
            {
                newMotivation.Id = Guid.NewGuid();
                newMotivation.IsVisible = 1;
            }
        }

        public void CheckRequiredMotivationFields(Lanlavik.PV.Common.List.Motivation.Motivation motivation, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(motivation, "motivation");
            if (businessResult == null)
            {
                // A local result stands in for null so that the Name check below can run.
                businessResult = new BusinessResult();
            }
            if (string.IsNullOrEmpty(motivation.Name))
            {
                businessResult.EntitiesRef[motivation].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.ModifyInput, "Core.List.Motivation.Message.MotivationNameRequired");
            }
        }
    }
}
