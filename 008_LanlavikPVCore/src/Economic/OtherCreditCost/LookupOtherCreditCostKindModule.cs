namespace Lanlavik.PV.Core.Economic.OtherCreditCost
{
    using System.Collections.Generic;
    using Lanlavik.PV.Common.Economic.OtherCreditCost;
    using Lanlavik.PV.Common.Lookup;
    using Lanlavik.Windows.Lookups;

    /// <summary>
    /// Module du lookup des types de recettes et dépenses spécifiques.
    /// </summary>
    public class LookupOtherCreditCostKindModule : LookupModuleBase<LookupOtherCreditCostKindModule, LookupOtherCreditCostKind, LookupOtherCreditCostKindView, System.Guid, LookupOtherCreditCostKindFilter, LookupOtherCreditCostKindFilterView>
    {
        #region Méthodes privées

        /// <summary>
        /// Retourne le élément associé à la clé indiquée en paramètre.
        /// </summary>
        /// <param name="key">La clé du élément.</param>
        /// <returns>Le élément demandé sinon <c>null</c>.</returns>
        protected override LookupOtherCreditCostKind KeyToEntity(System.Guid key)
        {
            // This resolves a key through the same provider and description as the list, so it
            // uses the same cache.
            return this.InstanceFor<LookupOtherCreditCostDataProvider>(LookupOtherCreditCostDataProvider.Description).GetEntity(key);
        }

        /// <summary>
        /// Méthode permettant de charger les éléments du lookup.
        /// </summary>
        /// <returns>les éléments du lookup.</returns>
        protected override IEnumerable<LookupOtherCreditCostKind> LoadEntities()
        {
            // The filter passed is this.Params.Entity, which the filter module fills with the
            // current category before loading.
            var result =
                this.InstanceFor<LookupOtherCreditCostDataProvider>(LookupOtherCreditCostDataProvider.Description)
                    .GetEntities(this.Params.Entity, out var businessResult);
            // A failed service result is checked here, before the entities are handed to the
            // lookup.
            this.CheckBusinessResult(businessResult);
            return result;
        }

        /// <summary>
        /// Méthode permettant de mapper la vue de lookup en texte.
        /// </summary>
        /// <param name="view">La vue de lookup.</param>
        /// <returns>La valeur de la vue de lookup sous forme de texte</returns>
        protected override string ViewToText(LookupOtherCreditCostKindView view)
        {
            // The kind's name is the text shown for a selected entry.
            return view.Entity.Name;
        }

        #endregion
    }
}
