using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Core.Map.Labels;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.Labels
{
    /// <summary>Filtre regroupant les données renseignées par l'utilisateur sur la fenêtre de recherche des variables (i.e. Critères de tri et filtres divers)</summary>
    public class LookupLabelVariableFilter : LookupFilterBase<Guid>
    {
        public SheetBusinessKindKind? SheetBusinessKindKind { get; set; }
        /// <summary>Liste des codes des variables masquées</summary>
        public HashSet<Guid> HiddenKeys { get; set; }
    }

    /// <summary>
    /// Module de recherche des variables utilisateur d'étiquettes
    /// </summary>
    public class LookupLabelVariableModule : Lanlavik.Windows.Lookups.UICustomLookupModule<LookupLabelVariableModule, LookupLabelVariable, Guid, LookupLabelVariableFilter>
    {
        /// <summary>
        /// Convertit la vue sur un couple LookupLabelVariable une chaine de caractère
        /// </summary>
        protected override string ViewToText(Lanlavik.Windows.Data.EntityViewBase<LookupLabelVariable> view)
        {
            return view.Entity.Name;
        }

        /// <summary>
        /// Convertit la clé en une entité LookupLabelVariable
        /// </summary>
        protected override LookupLabelVariable KeyToEntity(Guid key)
        {
            // Single keys resolve through the same data provider as the list load, so a key and
            // its listed entity come from one source.
            return InstanceFor<LookupLabelVariableDataProvider>().GetEntity(key);
        }

        /// <summary>Charge les entités</summary>
        protected override IEnumerable<LookupLabelVariable> LoadEntities()
        {
            // The filter passed to the provider is the user's search window entry, including the
            // sheet kind and the hidden variable keys.
            var provider = InstanceFor<LookupLabelVariableDataProvider>();
            var filter = Params.Entity;
            // The provider fills the business result alongside the entities.
            var codes = provider.GetEntities(filter, out var result);
            // The result is handed to ThrowBusinessResult before the list is returned, so a failed
            // load is reported instead of returning its entities as if the load had succeeded.
            ThrowBusinessResult(result);
            return codes;
        }
    }
}
