using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.List.AnimalCategory
{
    /// <summary>
    /// Animal category kind module
    /// </summary>
	public class LookupAnimalCategoryKindModule : UICustomLookupModule<LookupAnimalCategoryKindModule, LookupAnimalCategoryKind, int, LookupAnimalCategoryKindFilter>
    {
		/// <summary>
        /// Loads animal category kinds
        /// </summary>
        /// <returns>Animal category kinds</returns>
        protected override IEnumerable<LookupAnimalCategoryKind> LoadEntities()
        {
            BusinessResult businessResult;
            // Uses the shared context description, so this module reads the same cached kinds as
            // other users of the provider.
            var animalCategoryKinds = InstanceFor<LookupAnimalCategoryKindDataProvider>(LookupAnimalCategoryKindDataProvider.ContextDescription).GetEntities(Params.Entity, out businessResult);
            // Violations are raised as an exception instead of returning a partial list.
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }

            return animalCategoryKinds;
        }

		/// <summary>
        /// Converts view to text
        /// </summary>
        /// <param name="view">View to convert</param>
        /// <returns>Text of the view</returns>
        protected override string ViewToText(EntityViewBase<LookupAnimalCategoryKind> view)
        {
            // The displayed text of a kind is its image resource id, not its name.
            return view.Entity.ImageResourceId;
        }

        /// <summary>
        /// Converts the key to entity
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns>Return entity</returns>
        protected override LookupAnimalCategoryKind KeyToEntity(int key)
        {
            return InstanceFor<LookupAnimalCategoryKindDataProvider>(LookupAnimalCategoryKindDataProvider.ContextDescription).GetEntity(key);
        }

        /// <summary>
        /// Filters the animal category kind view list using the specified criteria.
        /// </summary>
        /// <param name="param">Filter params</param>
        /// <param name="options">Options</param>
        /// <param name="autocompletion">Autocompletion</param>
        /// <returns>Animal category kind view list</returns>
        protected override IEnumerable<EntityViewBase<LookupAnimalCategoryKind>> Filter(QueryFilterParams param, QueryFilterOptions options, out string autocompletion)
        {
            // An error message is shown only once the typed criteria reach the minimum filter
            // length; shorter input fails silently.
            options.WithErrorMessage = param.Criteria.ToString().Length >= Params.Entity.FilterValueMinLength;

            return base.Filter(param, options, out autocompletion);
        }
	}
}
