/*
 * Provides a lookup of NumericLegendUnit entries keyed by Guid. Both single entries and the full
 * list come from a LookupNumericLegendUnitDataProvider, obtained through InstanceFor with its
 * Description. Each entry is shown by its symbol.
 */
using System;
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;

namespace Lanlavik.PV.Core.Map.Representation
{
    /// <summary>
    /// Module de lookup numeric legend unit
    /// </summary>
    public class LookupNumericLegendUnitModule : UICustomLookupModule<LookupNumericLegendUnitModule, NumericLegendUnit, Guid>
    {
        #region Methods

        protected override Map.Representation.NumericLegendUnit KeyToEntity(Guid key)
        {
            return base.InstanceFor<LookupNumericLegendUnitDataProvider>(LookupNumericLegendUnitDataProvider.Description).Get(key);
        }

        protected override string ViewToText(Lanlavik.Windows.Data.EntityViewBase<Map.Representation.NumericLegendUnit> view)
        {
            // The unit's symbol, not its name, is the text the lookup displays.
            return view.Entity.Symbol;
        }

        protected override IEnumerable<Map.Representation.NumericLegendUnit> LoadEntities()
        {
            return base.InstanceFor<LookupNumericLegendUnitDataProvider>(LookupNumericLegendUnitDataProvider.Description).Items;
        }
        #endregion
    }
}
