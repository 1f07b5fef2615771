/*
 * Static rules for ZNT kinds. InitializeZNTKindDefaultValues gives a new kind a Guid, the caller's
 * display order and a visible flag. CheckRequiredZNTKindFields flags a name, abbreviation or code
 * that is null, empty or only whitespace.
 */
using System;

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.ZNT;

namespace Lanlavik.PV.Core.List.ZNT
{
    public static class ZNTKindRule
    {
        public static void CheckRequiredZNTKindFields(ZNTKind zntKind, BusinessResult businessResult)
        {
            // The null replacement happens before the parameter check, so a fresh result is used
            // whenever none is passed.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            ParameterHelper.CheckNullParameter(zntKind, "zntKind");
            // The field checks run only while the result holds no violations, so any earlier
            // failure recorded by the caller suppresses all three.
            if (!businessResult.HasViolations())
            {
                // Each condition reduces to null, empty or whitespace-only, and the IsNullOrEmpty
                // test guards the Trim call.
                if (string.IsNullOrEmpty(zntKind.Name) || (!string.IsNullOrEmpty(zntKind.Name) && string.IsNullOrEmpty(zntKind.Name.Trim())))
                {
                    businessResult.EntitiesRef[zntKind].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.ModifyInput, "Core.List.ZNT.Message.NameRequired");
                }
                if (string.IsNullOrEmpty(zntKind.Abbreviation) || (!string.IsNullOrEmpty(zntKind.Abbreviation) && string.IsNullOrEmpty(zntKind.Abbreviation.Trim())))
                {
                    businessResult.EntitiesRef[zntKind].PropertiesRef["Abbreviation"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.ModifyInput, "Core.List.ZNT.Message.CodeRequired");
                }
                if (string.IsNullOrEmpty(zntKind.Code) || (!string.IsNullOrEmpty(zntKind.Code) && string.IsNullOrEmpty(zntKind.Code.Trim())))
                {
                    businessResult.EntitiesRef[zntKind].PropertiesRef["Code"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.ModifyInput, "Core.List.ZNT.Message.CodeRequired");
                }
            }
        }

        public static void InitializeZNTKindDefaultValues(ZNTKind newZNTKind, int order)
        {
            ParameterHelper.CheckNullParameter(newZNTKind, "newZNTKind");
            newZNTKind.Id = Guid.NewGuid();
            // Order is stored as given, and no range is checked.
            newZNTKind.Order = order;
            newZNTKind.IsVisible = true;
        }
    }
}
