using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map.Config.SheetCategory;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.Config
{
    /// <summary>
    /// Represents a Sheet category data provider, which gets sheet categories in function of business adapter params.
    /// </summary>
    public class LookupSheetCategoryDataProvider : DataProviderBase<Guid, LookupSheetCategory, LookupSheetCategoryFilter>
    {
        /// <summary>Gets the business description property.</summary>
        public static readonly BusinessDataProviderDescription<LookupSheetCategoryDataProvider> Description = new BusinessDataProviderDescription<LookupSheetCategoryDataProvider>(Lanlavik.ComponentModel.ObjectScope.View);

        /// <summary>Loads the entities.</summary>
        /// <param name="parameters">The load parameters.</param>
        /// <param name="loadingKind">The loading kind.</param>
        /// <param name="businessResult">Business result.</param>
        /// <returns>Gets the list of entities.</returns>
        protected override IEnumerable<LookupSheetCategory> LoadEntities(LookupSheetCategoryFilter parameters, LoadingKind loadingKind, out Lanlavik.Data.BusinessResult businessResult)
        {
            // The service does the loading; this provider only trims the returned list in
            // GetDisplayableEntities, so excluded ids still travel through the load.
            return ServiceProviderHelper<ILoadMapService>.Instance.LoadSheetCategories(parameters, out businessResult);
        }          

        /// <summary>Gets the displayable entities.</summary>
        /// <param name="values">The origin entity list.</param>
        /// <param name="parameters">The load parameters.</param>
        /// <returns>Gets the list of displayable entities.</returns>
        protected override IEnumerable<LookupSheetCategory> GetDisplayableEntities(IEnumerable<LookupSheetCategory> values, LookupSheetCategoryFilter parameters)
        {
            //Apply filter on entities
            var list = new List<LookupSheetCategory>();
            // Keeps the service order; only categories whose id is in SheetCategorieIds are
            // dropped.
            foreach (LookupSheetCategory category in values)
            {
                //exclude categories to exclude
                if (parameters.SheetCategorieIds.Contains(category.Id))
                {
                    continue;
                }

                list.Add(category);
            }
            // An empty source yields an empty list, never null.
            return list;
        }
    }
}
