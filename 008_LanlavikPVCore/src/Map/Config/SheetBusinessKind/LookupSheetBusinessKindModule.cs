/*
 * Feeds the sheet business kind lookup from the shared data provider, turning business violations
 * into thrown errors and showing each kind by its name.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Map.Config.SheetBusinessKind
{
    /// <summary>
    /// Lookup des natures de planche, sur le cache de <see cref="LookupSheetBusinessKindDataProvider"/>.
    /// </summary>
    public class LookupSheetBusinessKindModule : UICustomLookupModule<LookupSheetBusinessKindModule, LookupSheetBusinessKind, Guid, LookupSheetBusinessKindFilter>
    {
        protected override IEnumerable<LookupSheetBusinessKind> LoadEntities()
        {
            BusinessResult br;
            // Params.Entity is the lookup's filter. The provider answers from its cache and loads
            // it only when the cache is empty.
            IEnumerable<LookupSheetBusinessKind> entities = InstanceFor<LookupSheetBusinessKindDataProvider>(LookupSheetBusinessKindDataProvider.Description).GetEntities(Params.Entity, out br);
            if (br.HasViolations())
            {
                // Thrown only on violations; on success the filtered, name-sorted list goes back
                // to the lookup.
                ThrowBusinessResult(br);
            }
            return entities;
        }

        protected override LookupSheetBusinessKind KeyToEntity(Guid key)
        {
            // Null when the key matches no kind the provider holds.
            return InstanceFor<LookupSheetBusinessKindDataProvider>(LookupSheetBusinessKindDataProvider.Description).GetEntity(key);
        }

        protected override string ViewToText(EntityViewBase<LookupSheetBusinessKind> view)
        {
            return view.Entity.Name;
        }
    }
}
