/*
 * Serves a characteristic's value-list items to a lookup control through the application-scoped
 * data provider. LoadEntities lists the items of the characteristic named in the lookup
 * parameters' entity, and KeyToEntity resolves a single item by id. Both pass the business result
 * to CheckBusinessResult before returning its value. The displayed text is the item's name.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Characteristic
{
    /// <summary>
    /// Module d'accès aux items de liste de valeurs d'une caractéristique
    /// </summary>
    public class LookupCharacteristicValueItemsModule : UICustomLookupModule<
        LookupCharacteristicValueItemsModule,
        LookupItemListVariable,
        Guid,
        LookupCharacteristicValueFilter>
    {
        /// <inheritdoc />
        protected override LookupItemListVariable KeyToEntity(Guid key)
        {
            // Served from the provider's item cache when that item's characteristic list has
            // already been loaded.
            var result = InstanceFor(LookupCharacteristicValueItemsDataProvider.Description).GetEntity(key);
            CheckBusinessResult(result);
            return result.Value;
        }

        /// <inheritdoc />
        protected override IEnumerable<LookupItemListVariable> LoadEntities()
        {
            var result = InstanceFor(LookupCharacteristicValueItemsDataProvider.Description)
                .LoadByCharacteristicId(Params.Entity.CharacteristicId);
            CheckBusinessResult(result);
            return result.Value;
        }

        /// <inheritdoc />
        protected override string ViewToText(EntityViewBase<LookupItemListVariable> view)
        {
            // Shows the entity's Name as the lookup text.
            return view.Entity.Name;
        }
    }
}
