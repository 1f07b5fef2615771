using System.Collections.Generic;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Module pour les lookups des repousses
    /// </summary>
    public class LookupRegrowthModule : UICustomLookupModule<LookupRegrowthModule, LookupRegrowth, int, LookupRegrowthFilter>
    {
        #region Methods

        /// <summary>
        /// Chargement des entités
        /// </summary>
        /// <returns>Toutes les entités correspondant au filtre</returns>
        protected override IEnumerable<LookupRegrowth> LoadEntities()
        {
            BusinessResult businessResult;
            // The filter entity from Params is passed to the provider, so the loaded list depends
            // on the current filter values.
            IEnumerable<LookupRegrowth> result = InstanceFor<LookupRegrowthDataProvider>(LookupRegrowthDataProvider.Description).GetEntities(Params.Entity, out businessResult);
            // The business result is rethrown only when it reports violations; otherwise the
            // provider result is returned as is.
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }

            return result;
        }

        /// <summary>
        /// Récupération des entités
        /// </summary>
        /// <param name="key">Clé</param>
        /// <returns>Entité correspondant à la clé est chargées</returns>
        protected override LookupRegrowth KeyToEntity(int key)
        {
            // Looks up a single entry by key through the same provider used for the list.
            return InstanceFor<LookupRegrowthDataProvider>(LookupRegrowthDataProvider.Description).GetEntity(key);
        }

        /// <summary>
        /// Affichage des données du lookup
        /// </summary>
        /// <param name="view">Entity</param>
        /// <returns>Les données du lookup à afficher</returns>
        protected override string ViewToText(EntityViewBase<LookupRegrowth> view)
        {
            // The lookup displays only the entity name.
            return view.Entity.Name;
        }

        #endregion Methods
    }
}
