namespace Lanlavik.PV.Core.Supply
{
    using System.Collections.Generic;

    using Lanlavik.Data;
    using Lanlavik.Data.Query;
    using Lanlavik.PV.Common.Lookup;
    using Lanlavik.PV.Common.Supply;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Lookups;

    /// <summary>
    /// Module LookupSupplyKind
    /// </summary>
    public class LookupSupplyKindModule : UICustomLookupModule<LookupSupplyKindModule, LookupSupplyKind, int, LookupSupplyKindFilter>
    {
        /// <summary>
        /// Permet d'afficher un élément dans la barre de recherche
        /// </summary>
        /// <param name="view">élément représenté par une vue</param>
        /// <returns>texte de la vue</returns>
        protected override string ViewToText(EntityViewBase<LookupSupplyKind> view)
        {
            // Only the name is shown in the search bar.
            return view.Entity.Name;
        }

        /// <summary>
        /// Permet de charger les entities pour les afficher dans la fenêtre Search.
        /// </summary>
        /// <returns>liste des entities</returns>
        protected override IEnumerable<LookupSupplyKind> LoadEntities()
        {
            BusinessResult businessResult;

            // Entities are read with the filter held in Params, so the search window reflects the
            // current filter; the provider reports problems through the out result instead of
            // throwing.
            IEnumerable<LookupSupplyKind> entities = this.InstanceFor<LookupSupplyKindDataProvider>(LookupSupplyKindDataProvider.ContextDescription).GetEntities(this.Params.Entity, out businessResult);

            // Any violation aborts the load through ThrowBusinessResult, so a partial list is
            // never returned alongside errors.
            if (businessResult.HasViolations())
            {
                this.ThrowBusinessResult(businessResult);
            }

            return entities;
        }

        /// <summary>
        /// Permet de charger l'entité selon la clé fournie.
        /// </summary>
        /// <param name="key">clé de l'entité</param>
        /// <returns>l'entité</returns>
        protected override LookupSupplyKind KeyToEntity(int key)
        {
            // The key is passed straight to the provider, whose lookup decides what an unknown
            // number yields.
            return this.InstanceFor<LookupSupplyKindDataProvider>(LookupSupplyKindDataProvider.ContextDescription).GetEntity(key);
        }

        /// <summary>
        /// Permet de filtrer les données pour une recherche dans la barre.
        /// </summary>
        /// <param name="param">les filtres sélectionnés par l'utilisateur</param>
        /// <param name="options">option pour la recherche</param>
        /// <param name="autocompletion">chaîne de caractère autocomplétée</param>
        /// <returns>entités envoyées à la lookup</returns>
        protected override IEnumerable<EntityViewBase<LookupSupplyKind>> Filter(QueryFilterParams param, QueryFilterOptions options, out string autocompletion)
        {
            // The error message is shown only once the typed criteria reach the filter's minimum
            // length, so a short partial entry that matches nothing stays silent; text exactly at
            // the minimum already counts.
            options.WithErrorMessage = param.Criteria.ToString().Length >= this.Params.Entity.FilterValueMinLength;

            return base.Filter(param, options, out autocompletion);
        }
    }
}
