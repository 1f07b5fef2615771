using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.Config.SheetCategory;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Rules dedicated to <see cref="Common.Map.Config.SheetCategory.SheetCategory"/> instance
    /// </summary>
    public class SheetCategoryRule
    {
        /// <summary>
        /// Initialize a new <see cref="Common.Map.Config.SheetCategory.SheetCategory"/> with default values.
        /// </summary>
        /// <param name="newSheetCategory">The new <see cref="Common.Map.Config.SheetCategory.SheetCategory"/> instance </param>
        /// <param name="currentDomainId">The current domain Id.</param>
        /// <param name="businessResult">the <see cref="BusinessResult"/>.</param>
        public void InitializeSheetCategoryDefaultValues(SheetCategory newSheetCategory, int currentDomainId, BusinessResult businessResult)
        {
            // A null category is ignored silently; the domain id and business result are not
            // checked.
            if (newSheetCategory != null)
            {
                newSheetCategory.Id = System.Guid.NewGuid();
                newSheetCategory.DomainId = currentDomainId;
            }
        }

        /// <summary>
        /// Checks all required fields required to instantiate a <see cref="SheetCategory"/>.
        /// </summary>
        /// <param name="sheetCategory">The <see cref="SheetCategory"/> instance.</param>
        /// <param name="businessResult"><see cref="BusinessResult"/> instance to be filled with addtional informations.</param>
        public void CheckSheetCategoryRequiredFields(SheetCategory sheetCategory, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(sheetCategory, "sheetCategory");
            // When no result is passed, violations go to a local instance and are lost to the
            // caller.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            // A null or empty name and a whitespace-only name give different messages; the Trim
            // below is reached only for a non-null name.
            if (string.IsNullOrEmpty(sheetCategory.Name))
            {
                businessResult.EntitiesRef[sheetCategory].PropertiesRef["Name"].Violations.Add(BusinessErrorKinds.FieldRef.Required, Lanlavik.Data.BusinessViolationLevel.Error, "Core.Map.Config.SheetCategory.Message.SheetCategoryNameRequired");
            }
            else if (string.IsNullOrEmpty(sheetCategory.Name.Trim()))
            {
                businessResult.EntitiesRef[sheetCategory].PropertiesRef["Name"].Violations.Add(BusinessErrorKinds.FieldRef.Required, Lanlavik.Data.BusinessViolationLevel.Error, "Core.Map.Config.SheetCategory.Message.SheetCategorySpaceError");
            }
        }
    }
}
