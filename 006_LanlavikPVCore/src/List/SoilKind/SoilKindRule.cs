/*
 * Validates and initializes soil kinds. The check flags a missing name on the kind's entry in the
 * business result, and initialization assigns a new Guid and a visible flag.
 */
using System;

using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.SoilKind;

namespace Lanlavik.PV.Core.List.SoilKind
{
    public class SoilKindRule
    {
        public void CheckRequireFields(Lanlavik.PV.Common.List.SoilKind.SoilKind soilKind, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(soilKind, "soilKind");
            if (businessResult == null)
            {
                // Replacing null keeps the indexing below from failing.
                businessResult = new BusinessResult();
            }
            // Whitespace-only names count as missing. The null test comes first so that Trim is
            // never called on null.
            if (soilKind.Name == null || string.IsNullOrEmpty(soilKind.Name.Trim()))
            {
                businessResult.EntitiesRef[soilKind].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.ModifyInput, "Core.List.SoilKind.Message.SoilKindNameFieldRequired");
            }
        }

        public static void InitializeDefaultValues(Lanlavik.PV.Common.List.SoilKind.SoilKind newSoilKind)
        {
            ParameterHelper.CheckNullParameter(newSoilKind, "newZNTKind");
            newSoilKind.Id = Guid.NewGuid();
            newSoilKind.IsVisible = 1;
        }
    }
}
