using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.List.AnimalCategory
{
    /// <summary>
    /// Animal category kind data provider
    /// </summary>
    public class LookupAnimalCategoryKindDataProvider : DataProviderBase<int, LookupAnimalCategoryKind, LookupAnimalCategoryKindFilter>
    {
        /// <summary>
        /// Load the entities using the provided loading kind.
        /// </summary>
        /// <param name="parameters">Provider parameters</param>
        /// <param name="loadingKind">Loading kind</param>
        /// <param name="businessResult">Business result</param>
        /// <returns>Loaded entities</returns>
        protected override IEnumerable<LookupAnimalCategoryKind> LoadEntities(LookupAnimalCategoryKindFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            // Kinds are always loaded from the list service; the filter is passed through
            // unchanged.
            return ServiceProviderHelper<ILoadListService>.Instance.LoadAnimalCategoryKinds(parameters, out businessResult);
        }

        /// <summary>
        /// Get the displayable entities from the specified values and parameters.
        /// </summary>
        /// <param name="values">Values</param>
        /// <param name="parameters">Query parameters</param>
        /// <returns>The displayable entities</returns>
        protected override IEnumerable<LookupAnimalCategoryKind> GetDisplayableEntities(IEnumerable<LookupAnimalCategoryKind> values, LookupAnimalCategoryKindFilter parameters)
        {
            // No filtering or sorting; the service order is kept as displayed.
            return values;
        }

        /// <summary>
        /// Gets an entity by its name.
        /// </summary>
        /// <param name="name">Name of the desired entity we want</param>
        /// <param name="values">Entities</param>
        /// <returns>Entity found</returns>
        protected override LookupAnimalCategoryKind GetEntityByName(string name, IEnumerable<LookupAnimalCategoryKind> values)
        {
            // Exact, case-sensitive name match; returns null when no kind has that name and the
            // first entry when several do.
            return values.FirstOrDefault(item => item.Name == name);
        }

        /// <summary>
        /// Animal category kind data provider description.
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupAnimalCategoryKindDataProvider> ContextDescription = new BusinessDataProviderDescription<LookupAnimalCategoryKindDataProvider>(ObjectScope.Context);
    }
}
