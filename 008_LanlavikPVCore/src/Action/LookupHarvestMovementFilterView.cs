/*
 * Exposes the filter's BotanicalSpeciesId as a bindable view property, so a lookup can be attached
 * to it.
 */
using Lanlavik.PV.Common.Action;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Action
{
    public class LookupHarvestMovementFilterView : EntityViewBase<LookupHarvestMovementFilter>
    {
        #region BotanicalSpeciesId

        /// <summary>
        /// The property name comes from nameof, so it follows renames of the filter property.
        /// </summary>
        public static readonly EntityValueProperty<LookupHarvestMovementFilter, LookupHarvestMovementFilterView, int> BotanicalSpeciesIdProperty
            = new EntityValueProperty<LookupHarvestMovementFilter, LookupHarvestMovementFilterView, int>(nameof(LookupHarvestMovementFilter.BotanicalSpeciesId));

        public int BotanicalSpeciesId
        {
            get { return GetValue(BotanicalSpeciesIdProperty); }
            set { SetValue(BotanicalSpeciesIdProperty, value); }
        }

        #endregion
    }
}
