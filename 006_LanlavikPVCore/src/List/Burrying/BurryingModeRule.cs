/*
 * Handles burial modes. New modes get a fresh Guid, an empty name and a visible flag, and the
 * required-field check flags an empty name. HasReferentialMode tells whether a lookup mode is tied
 * to a national reference.
 */
using System;

using Lanlavik.Data;
using Lanlavik.Data.Internal;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Burrying;
using LookupBurryingMode = Lanlavik.PV.Common.List.Burrying.LookupBurryingMode;

namespace Lanlavik.PV.Core.List.Burrying
{

    public class BurryingModeRule
    {

        public void InitializeBurryingModeDefaultValues(BurryingMode newBurryingMode, BusinessResult businessResult)
        {
            // A null mode is ignored rather than rejected, and the businessResult argument is not
            // used.
            if (newBurryingMode != null)
            {
                newBurryingMode.Id = Guid.NewGuid();
                newBurryingMode.Name = string.Empty;
                newBurryingMode.IsVisible = 1;
            }
        }

        public void CheckBurryindModeRequiredFields(BurryingMode burryingMode, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(burryingMode, "burryingMode");
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            // Only Name is checked. Because InitializeBurryingModeDefaultValues sets it to an
            // empty string, a mode saved without edits fails here.
            if (string.IsNullOrEmpty(burryingMode.Name))
            {
                businessResult.EntitiesRef[burryingMode].PropertiesRef["Name"].Violations.Add(BusinessErrorKinds.FieldRef.Required, BusinessViolationLevel.ModifyInput, "Core.List.Burrying.Message.BurryingModeNameRequired");
            }
        }

        /// <summary>
        /// Returns true only when the lookup is non-null and GuidHelper.IsNullOrEmpty reports its
        /// NationalId as set.
        /// </summary>
        public static bool HasReferentialMode(LookupBurryingMode burryingMode)
        {
            if (burryingMode == null)
                return false;
            return !GuidHelper.IsNullOrEmpty(burryingMode.NationalId);
        }
    }
}
