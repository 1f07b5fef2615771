using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Module pour les lookups des destinations de cultures
    /// </summary>
    public class LookupCropDestinationModule : UICustomLookupModule<LookupCropDestinationModule, LookupCropDestination, int, LookupCropDestinationFilter>
    {
        #region Methods

        /// <summary>
        /// Chargement des entités
        /// </summary>
        /// <returns>Toutes les entités correspondant au filtre</returns>
        protected override IEnumerable<LookupCropDestination> LoadEntities()
        {
            BusinessResult businessResult;
            IEnumerable<LookupCropDestination> result = InstanceFor<LookupCropDestinationDataProvider>(LookupCropDestinationDataProvider.Description).GetEntities(Params.Entity, out businessResult);
            // Called unconditionally, unlike the regrowth and residues modules which first test
            // HasViolations.
            ThrowBusinessResult(businessResult);

            return result;
        }

        /// <summary>
        /// Récupération des entités
        /// </summary>
        /// <param name="key">Clé</param>
        /// <returns>Entité correspondant à la clé est chargées</returns>
        protected override LookupCropDestination KeyToEntity(int key)
        {
            // Looks up a single entry by key through the same provider used for the list.
            return InstanceFor<LookupCropDestinationDataProvider>(LookupCropDestinationDataProvider.Description).GetEntity(key);
        }

        /// <summary>
        /// Affichage des données du lookup
        /// </summary>
        /// <param name="view">Entity</param>
        /// <returns>Les données du lookup à afficher</returns>
        protected override string ViewToText(EntityViewBase<LookupCropDestination> view)
        {
            return view.Entity.Name;
        }

        /// <summary>
        /// Overrides filtering only to decide whether an error message may be shown.
        /// </summary>
        protected override IEnumerable<EntityViewBase<LookupCropDestination>> Filter(QueryFilterParams param, QueryFilterOptions options, out string autocompletion)
        {
            // An error message is allowed only once the typed criteria reach FilterValueMinLength,
            // e.g. with a minimum of 3, "ab" shows none and "abc" may show one.
            options.WithErrorMessage = param.Criteria.ToString().Length >= Params.Entity.FilterValueMinLength;
            // The actual filtering and autocompletion are left to the base class with the adjusted
            // options.
            return base.Filter(param, options, out autocompletion);
        }

        #endregion Methods
    }
}
