/*
 * Prepares and validates animal category records. InitializeDefaultValues gives a new category a
 * fresh Guid, the kind it is created under, and unlocked, visible flags. CheckRequiredFields
 * records a ModifyInput violation on the category's entry in the BusinessResult for each missing
 * required field.
 */
using System;

using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.AnimalCategory;

namespace Lanlavik.PV.Core.List.AnimalCategory
{

    public class AnimalCategoryRule
    {
        /// <summary>
        /// Name counts as missing when it is null or empty, and the two kind ids count as missing
        /// when they are zero, so 0 is never a valid kind id here. Each failed check adds its own
        /// violation, so a blank record yields three.
        /// </summary>
        public void CheckRequiredFields(Lanlavik.PV.Common.List.AnimalCategory.AnimalCategory animalCategory, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(animalCategory, "animalCategory");
            if (businessResult == null)
            {
                // A local result is made so that the indexing below never runs on null.
                businessResult = new BusinessResult();
            }
            if (string.IsNullOrEmpty(animalCategory.Name))
            {
                businessResult.EntitiesRef[animalCategory].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.ModifyInput, "Core.List.AnimalCategory.Message.NameRequired");
            }
            if (animalCategory.AnimalCategoryKindId == 0)
            {
                businessResult.EntitiesRef[animalCategory].PropertiesRef["AnimalCategoryKindId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.ModifyInput, "Core.List.AnimalCategory.Message.AnimalCategoryKindRequired");
            }
            if (animalCategory.LivestockKindId == 0)
            {
                businessResult.EntitiesRef[animalCategory].PropertiesRef["LivestockKindId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.ModifyInput, "Core.List.AnimalCategory.Message.LivestockKindRequired");
            }
        }

        public static void InitializeDefaultValues(Lanlavik.PV.Common.List.AnimalCategory.AnimalCategory animalCategory, int animalCategoryKindId)
        {
            ParameterHelper.CheckNullParameter(animalCategory, "animalCategory");
            ParameterHelper.CheckNullParameter(animalCategoryKindId, "animalCategoryKindId");
            animalCategory.Id = Guid.NewGuid();
            animalCategory.AnimalCategoryKindId = animalCategoryKindId;
            // IsLocked and IsVisible are integer flags: 0 leaves the category unlocked and 1 makes
            // it visible.
            animalCategory.IsLocked = 0;
            animalCategory.IsVisible = 1;
        }
    }
}
