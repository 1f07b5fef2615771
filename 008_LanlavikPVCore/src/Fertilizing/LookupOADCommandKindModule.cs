using System.Collections.Generic;

using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Module de la boîte de recherche des types de commande OAD
    /// </summary>
    public class LookupOADCommandKindModule : UICustomLookupModule<LookupOADCommandKindModule, LookupOADCommandKind, int, LookupOADCommandKindFilter>
    {
        /// <summary>
        /// Convertit la clé en une entité réelle
        /// </summary>
        /// <param name="key">La clé</param>
        /// <returns></returns>
        protected override LookupOADCommandKind KeyToEntity(int key)
        {
            return this.InstanceFor<LookupOADCommandKindDataProvider>().GetEntity(key);
        }

        /// <summary>
        /// Charge la collection d'entités demandées
        /// </summary>
        protected override IEnumerable<LookupOADCommandKind> LoadEntities()
        {
            // Entities are loaded through the data provider with the current filter entity; the
            // business result is checked before its value is returned.
            var res = this.InstanceFor<LookupOADCommandKindDataProvider>().GetEntities(Params.Entity);
            this.CheckBusinessResult(res);
            return res.Value;
        }

        /// <summary>
        /// Retourne le texte associé à la vue
        /// </summary>
        /// <param name="view">La vue</param>
        /// <returns></returns>
        protected override string ViewToText(EntityViewBase<LookupOADCommandKind> view)
        {
            // The lookup box shows only the entity name, so two kinds with the same name look
            // alike in the list.
            return view.Entity.Name;
        }
    }
}
