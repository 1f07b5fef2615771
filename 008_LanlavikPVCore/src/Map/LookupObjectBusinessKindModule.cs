using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Map;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Map
{
    public class LookupObjectBusinessKindModule : UICustomLookupModule<LookupObjectBusinessKindModule, LookupObjectBusinessKind, Guid, LookupObjectBusinessKindFilter>
    {
        ///<summary>
        /// Retourne l'entité en fonction d'une clé.
        ///</summary>
        protected override LookupObjectBusinessKind KeyToEntity(Guid key)
        {
            return InstanceFor<LookupObjectBusinessKindDataProvider>().GetEntity(key);
        }

        /// <summary>
        /// Libelé du lookup en fonction de l'view donnée.
        /// </summary>
        protected override string ViewToText(EntityViewBase<LookupObjectBusinessKind> view)
        {
            return view.Entity.Name;
        }

        /// <summary>
        /// Charge les entités filtrées par le <see cref="UICustomLookupModuleBase{TLookupModule, TEntity, TKey, TFilterParameters}.Params"/>
        /// </summary>
        /// <returns>Une enumération des entités chargées.</returns>
        protected override IEnumerable<LookupObjectBusinessKind> LoadEntities()
        {
            IEnumerable<LookupObjectBusinessKind> result = InstanceFor<LookupObjectBusinessKindDataProvider>().GetEntities(Params.Entity, out var res);
            if (res.HasViolations())
            {
                ThrowBusinessResult(res);
            }

            return result;
        }
    }
}
