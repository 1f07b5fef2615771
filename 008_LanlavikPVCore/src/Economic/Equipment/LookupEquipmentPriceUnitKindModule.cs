/*
 * Lookup module for equipment price unit kinds keyed by short. It loads the list through
 * LookupEquipmentPriceUnitKindDataProvider with the filter held in Params.Entity, resolves a
 * single key through the same provider, and shows each entry by its UnitSymbol.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.Equipment;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Economic.Equipment
{
    public class LookupEquipmentPriceUnitKindModule : UICustomLookupModule<LookupEquipmentPriceUnitKindModule, LookupEquipmentPriceUnitKind, short, LookupEquipmentPriceUnitKindFilter>
    {
        protected override IEnumerable<LookupEquipmentPriceUnitKind> LoadEntities( )
        {
            BusinessResult result;
            IEnumerable<LookupEquipmentPriceUnitKind> data = this.InstanceFor<LookupEquipmentPriceUnitKindDataProvider>( LookupEquipmentPriceUnitKindDataProvider.Description ).GetEntities( this.Params.Entity, out result );
            // The business result is checked and reported, but the data is returned whether or not
            // the check passes.
            this.CheckBusinessResult( result );
            return data;
        }

        protected override LookupEquipmentPriceUnitKind KeyToEntity( short key )
        {
            return this.InstanceFor<LookupEquipmentPriceUnitKindDataProvider>( LookupEquipmentPriceUnitKindDataProvider.Description ).GetEntity( key );
        }

        protected override string ViewToText( EntityViewBase<LookupEquipmentPriceUnitKind> view )
        {
            // The unit kind's UnitSymbol is the text displayed for each entry.
            return view.Entity.UnitSymbol;
        }
    }
}
