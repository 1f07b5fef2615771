using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.List.AnimalCategory
{
    /// <summary>
    /// Animal category referential module.
    /// </summary>
    public class LookupAnimalCategoryReferentialModule : LookupValueModule<LookupAnimalCategoryReferentialModule, string, LookupAnimalCategoryFilter>
    {
        #region LoadData

        /// <summary>
        /// Load animal category names of the referential list configured in the filter.
        /// </summary>
        /// <returns>Animal category names</returns>
        protected override IEnumerable<string> LoadData()
        {
            BusinessResult businessResult;
            var animalCategories = InstanceFor<LookupAnimalCategoryDataProvider>(LookupAnimalCategoryDataProvider.Description).GetEntities(Params.Entity, out businessResult);

            // Only names are returned; categories sharing a name give repeated values unless
            // GetValuesOf removes them.
            return GetValuesOf(animalCategories, animalCategory => animalCategory.Name);
        }

        #endregion
    }
}
