using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Provides <see cref="LookupEfficiency"/> data for UI.
    /// </summary>
    public class LookupEfficiencyModule : LookupModuleBase<LookupEfficiencyModule, LookupEfficiency, EntityViewBase<LookupEfficiency>, int, LookupEfficiencyFilter, EntityViewBase<LookupEfficiencyFilter>>
    {
        #region Protected (override) Methods

        /// <summary>
        /// Loads the <see cref="LookupEfficiency"/> collection from dataprovider
        /// </summary>
        /// <returns>the collection</returns>
        protected override IEnumerable<LookupEfficiency> LoadEntities()
        {
            // The current filter of the lookup parameters decides which efficiencies are loaded.
            BusinessResult<IEnumerable<LookupEfficiency>> businessResult = InstanceFor<LookupEfficiencyDataProvider>(LookupEfficiencyDataProvider.Description)
                .GetEntities(Params.Entity);
            // The business result is checked before its value is returned, so violations reach the
            // module's handling.
            CheckBusinessResult(businessResult);

            return businessResult.Value;
        }

        /// <summary>
        /// Indicates how transform a key to <see cref="LookupEfficiency"/>
        /// </summary>
        /// <param name="key">The value to transform</param>
        /// <returns>The result item</returns>
        protected override LookupEfficiency KeyToEntity(int key)
        {
            return InstanceFor<LookupEfficiencyDataProvider>(LookupEfficiencyDataProvider.Description).GetEntity(key);
        }

        /// <summary>
        /// Indicates how transform the data view to text
        /// </summary>
        /// <param name="view">The input value</param>
        /// <returns>The result text</returns>
        protected override string ViewToText(EntityViewBase<LookupEfficiency> view)
        {
            // The displayed text is the Name of the entity.
            return view.Entity.Name;
        }

        #endregion Protected (override) Methods
    }
}
