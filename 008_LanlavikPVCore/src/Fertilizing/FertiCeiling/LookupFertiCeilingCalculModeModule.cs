/*
 * Drives a lookup control over LookupFertiCeilingCalculMode entries. It resolves single keys, full
 * lists and display text through LookupFertiCeilingCalculModeDataProvider, which it obtains
 * through that provider's Description.
 */
using System.Collections.Generic;
using Lanlavik.PV.Common.Fertilizing.FertiCeiling;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Data;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Fertilizing.FertiCeiling
{
    /// <summary>
    /// CalculMode lookup module
    /// </summary>
    public class LookupFertiCeilingCalculModeModule : UICustomLookupModule<LookupFertiCeilingCalculModeModule, LookupFertiCeilingCalculMode, int, LookupFertiCeilingCalculModeFilter>
    {
        /// <summary>
        /// Key To entity
        /// </summary>
        /// <param name="key">key</param>
        /// <returns>entity</returns>
        protected override LookupFertiCeilingCalculMode KeyToEntity(int key)
        {
            // A single key is resolved by GetEntity on the provider, not by searching the list
            // already loaded by LoadEntities.
            return InstanceFor<LookupFertiCeilingCalculModeDataProvider>(LookupFertiCeilingCalculModeDataProvider.Description).GetEntity(key);
        }

        /// <summary>
        /// Gets all entities
        /// </summary>
        /// <returns>all entities</returns>
        protected override IEnumerable<LookupFertiCeilingCalculMode> LoadEntities()
        {
            // The list is requested using the module's Params.Entity as the filter.
            var result = InstanceFor<LookupFertiCeilingCalculModeDataProvider>(LookupFertiCeilingCalculModeDataProvider.Description).GetEntities(Params.Entity);

            // Any violation aborts the load by throwing through ThrowBusinessResult, so no list is
            // returned in that case.
            if (result.HasViolations())
            {
                ThrowBusinessResult(result);
            }

            return result.Value;
        }

        /// <summary>
        /// View To Text
        /// </summary>
        /// <param name="view">view</param>
        /// <returns>Text</returns>
        protected override string ViewToText(EntityViewBase<LookupFertiCeilingCalculMode> view)
        {
            // The mode's Name is the displayed text, so view.Entity must not be null.
            return view.Entity.Name;
        }
    }
}
