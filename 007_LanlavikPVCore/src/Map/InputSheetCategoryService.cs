/*
 * Service entry points for adding, loading, updating and deleting sheet categories. Each method
 * creates a new BusinessResult and hands it back through its out parameter. Add and update wrap
 * the single category in a collection and run the name unicity check from
 * SheetCategoryRuleService. They call SheetCategoryDalService only when that check recorded no
 * violation. Load and delete go straight to the data layer, and every call uses a HeaderDetail
 * filter.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Map.Config.SheetCategory;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.Data;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Core.Map
{
    public class InputSheetCategoryService : Lanlavik.ServiceModel.ServiceBase, IInputSheetCategoryService
    {
        #region Method(s)

        /// <summary>
        /// A duplicate name, whether in the database or in the batch, leaves the violation in
        /// businessResult and skips the insert entirely.
        /// </summary>
        public void AddSheetCategory(SheetCategory sheetCategory, out BusinessResult businessResult)
        {
            SheetCategoryCollection sheetCategories = new SheetCategoryCollection();
            var sheetCategoryDal = new SheetCategoryDalService();
            var rule = new SheetCategoryRuleService();

            businessResult = new BusinessResult();

            sheetCategories.Add(sheetCategory);
            rule.CheckSheetCategories(sheetCategories, businessResult);
            if (!businessResult.HasViolations())
                sheetCategoryDal.AddSheetCategories(new SheetCategoryFilter { FilterInfoLevels = FilterInfoLevels.HeaderDetail }, 
                    sheetCategories, businessResult);
        }

        /// <summary>
        /// Returns null rather than an empty collection when the data layer catches a SQL error.
        /// </summary>
        public SheetCategoryCollection LoadSheetCategories(out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            return new SheetCategoryDalService().LoadSheetCategories(new SheetCategoryFilter
            {
                FilterInfoLevels = FilterInfoLevels.HeaderDetail
            }, businessResult);
        }

        /// <summary>
        /// Same check-then-write flow as AddSheetCategory, but the rule check excludes the
        /// category's own Id, so keeping the current name is not a conflict.
        /// </summary>
        public void UpdateSheetCategory(SheetCategory sheetCategory, out BusinessResult businessResult)
        {
            SheetCategoryCollection sheetCategories = new SheetCategoryCollection();
            var sheetCategoryDal = new SheetCategoryDalService();
            businessResult = new BusinessResult();
            var rule = new SheetCategoryRuleService();
            
            sheetCategories.Add(sheetCategory);
            rule.CheckSheetCategories(sheetCategories, businessResult);
            if (!businessResult.HasViolations())
                sheetCategoryDal.UpdateSheetCategories(new SheetCategoryFilter
            {
                FilterInfoLevels = FilterInfoLevels.HeaderDetail
            }, sheetCategories, businessResult);
        }

        /// <summary>
        /// No rule check here; the data layer itself refuses ids still referenced by map
        /// categories.
        /// </summary>
        public void DeleteSheetCategories(List<Guid> sheetCategoryIds, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            SheetCategoryDalService sheetCategoryDal = new SheetCategoryDalService();
            sheetCategoryDal.DeleteSheetCategories(new SheetCategoryFilter
            {
                FilterInfoLevels = FilterInfoLevels.HeaderDetail
            }, sheetCategoryIds, businessResult);
        }

        #endregion
    }
}
