using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Module de la liste des Types de semis
    /// </summary>
    public class LookupSowingKindModule : UICustomLookupModule<LookupSowingKindModule, LookupSowingKind, int, LookupSowingKindFilter>
    {
        /// <summary>
        /// List the entities.
        /// </summary>
        /// <returns>Collection of loaded entities.</returns>
        protected override IEnumerable<LookupSowingKind> LoadEntities()
        {
            BusinessResult result;

            IEnumerable<LookupSowingKind> entities = this.InstanceFor<Core.Parcels.Plot.LookupSowingKindDataProvider>(LookupSowingKindDataProvider.Description).GetEntities(this.Params.Entity, out result);

            // Only violations abort the load here, unlike the ploughing-period module, which goes
            // through CheckBusinessResult.
            if (result.HasViolations())
            {
                this.ThrowBusinessResult(result);
            }
            
            // Returned only after the violation check has passed.
            return entities;
        }

        /// <summary>
        /// Convertit une cléen l'entité associée.
        /// </summary>
        /// <param name="key">Valeur de la clé.</param>
        /// <returns>Entité correspondant à la clé.</returns>
        protected override LookupSowingKind KeyToEntity(int key) => this.InstanceFor<Core.Parcels.Plot.LookupSowingKindDataProvider>(LookupSowingKindDataProvider.Description).GetEntity(key);

        /// <summary>
        /// Convertit une vue en une chaîne de caractères.
        /// </summary>
        /// <param name="view">Vue à convertir en caractères.</param>
        /// <returns>Valeur de texte associée à la vue.</returns>
        protected override string ViewToText(EntityViewBase<LookupSowingKind> view) => view.Entity.Name;
    }
}
