using System.Collections.Generic;
using System.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Module de la liste des périodes de labour.
    /// </summary>
    public class LookupPloughingPeriodModule : UICustomLookupModule<LookupPloughingPeriodModule, LookupPloughingPeriod, short, LookupPloughingPeriodFilter>
    {
        /// <summary>
        /// List the entities.
        /// </summary>
        /// <returns>Collection of loaded entities.</returns>
        protected override IEnumerable<LookupPloughingPeriod> LoadEntities()
        {
            // Filled by the provider call below; it must be checked before the entities are
            // returned.
            BusinessResult result;

            // Params.Entity is the filter for the query, so the period list depends on what the
            // caller sets there.
            IEnumerable<LookupPloughingPeriod> entities = this
                .InstanceFor<LookupPloughingPeriodDataProvider>(LookupPloughingPeriodDataProvider.Description).GetEntities(this.Params.Entity, out result);

            // A failing result stops the load before any entity reaches the lookup.
            this.CheckBusinessResult(result);

            return entities;
        }

        /// <summary>
        /// Convertit une cléen l'entité associée.
        /// </summary>
        /// <param name="key">Valeur de la clé.</param>
        /// <returns>Entité correspondant à la clé.</returns>
        protected override LookupPloughingPeriod KeyToEntity(short key)
        {
            // Resolves a single key through the same provider description as the list, so both
            // share its cache.
            return this.InstanceFor<LookupPloughingPeriodDataProvider>(LookupPloughingPeriodDataProvider.Description).GetEntity(key);
        }

        /// <summary>
        /// Convertit une vue en une chaîne de caractères.
        /// </summary>
        /// <param name="view">Vue à convertir en caractères.</param>
        /// <returns>Valeur de texte associée à la vue.</returns>
        protected override string ViewToText(EntityViewBase<LookupPloughingPeriod> view) => view.Entity.Name;
    }
}
