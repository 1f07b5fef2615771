using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.Map;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Map.Representation
{
    /// <summary>
    /// Module for Theme Lookup
    /// </summary>
	public class LookupThemeModule : UICustomLookupModule<LookupThemeModule, LookupTheme, System.Guid, LookupThemeFilter>
	{
        /// <summary>
        /// Constructor
        /// </summary>
		public LookupThemeModule()
        {
        }

        /// <summary>
        /// Get entity from local cache
        /// </summary>
        /// <param name="key">key</param>
        /// <returns>Entity</returns>
		protected override LookupTheme KeyToEntity(System.Guid key)
		{
			return InstanceFor<LookupThemeDataProvider>(LookupThemeDataProvider.Description).GetEntity(key);
		}

        /// <summary>
        /// Get Entity's Name
        /// </summary>
        /// <param name="view">The entity</param>
        /// <returns>The name</returns>
        protected override string ViewToText(EntityViewBase<LookupTheme> view)
        {
            return view.Entity.Name;
        }

        /// <summary>
        /// Loads the entities
        /// </summary>
        /// <returns>The collection</returns>
        protected override IEnumerable<LookupTheme> LoadEntities()
        {
            BusinessResult result;
            // The current lookup parameters filter the cached themes by sheet business kind.
            IEnumerable<LookupTheme> res = ((LookupThemeDataProvider)InstanceFor<LookupThemeDataProvider>(LookupThemeDataProvider.Description)).GetEntities(Params.Entity, out result);
            // Violations become an exception, so callers never receive a partial list along with a
            // failed result.
            if (result.HasViolations())
            {
                ThrowBusinessResult(result);
            }
            return res;

        }
	}
}
