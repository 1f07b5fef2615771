/*
 * Supplies supply categories to a lookup. They are loaded from the supply load service, and only
 * those whose category flag falls within the filter's SupplyCategories mask are kept.
 */
namespace Lanlavik.PV.Core.Supply
{
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DataProvider;
    using Lanlavik.PV.Common.Supply;
    using Lanlavik.ServiceModel;

    public class LookupSupplyCategoryDataProvider : DataProviderBase<int, LookupSupplyCategory, LookupSupplyCategoryFilter>
    {
        public static readonly BusinessDataProviderDescription<LookupSupplyCategoryDataProvider> ContextDescription =
            new BusinessDataProviderDescription<LookupSupplyCategoryDataProvider>(scope: Lanlavik.ComponentModel.ObjectScope.Application);

        protected override IEnumerable<LookupSupplyCategory> LoadEntities(LookupSupplyCategoryFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            return ServiceProviderHelper<ILoadSupplyService>.Instance.LoadSupplyCategories(parameters, out businessResult);
        }

        protected override IEnumerable<LookupSupplyCategory> GetDisplayableEntities(IEnumerable<LookupSupplyCategory> values, LookupSupplyCategoryFilter parameters)
        {
            // Each Id is converted to a SupplyCategories value through its string form. The item
            // stays only when all of that value's bits are present in the mask, so a mask of
            // Liquid | Item keeps an Item row. The result is materialized with ToList.
            return values.Where(item =>
                        (parameters.SupplyCategories & EnumHelperPV.EnumValueOf<SupplyCategories>(item.Id.ToString())) == EnumHelperPV.EnumValueOf<SupplyCategories>(item.Id.ToString())).ToList();
        }
    }
}
