namespace Lanlavik.PV.Core.Economic.OtherCreditCost
{
    using System;
    using System.Collections.Generic;
    using Lanlavik.Data;
    using Lanlavik.Windows.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Economic.OtherCreditCost;
    using Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost;
    using Lanlavik.ServiceModel;

    /// <summary>
    /// Gestionnaire de suppression pour les recettes et dépenses spécifiques
    /// </summary>
    public class OtherCreditCostDeleteManager : EntityDeleteManager<OtherCreditCost, OtherCreditCostView, Guid>
    {
        #region Constructeurs

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="module">Module associé</param>
        /// <param name="deleteMessagePath">Message de suppression associé</param>
        public OtherCreditCostDeleteManager(UIListModule<OtherCreditCost, Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView> module,
                                      string deleteMessagePath)
            : base(module)
        {
            // The message path comes from the caller, so one manager class can serve both credits
            // and costs.
            this.DeleteMessagesPath = deleteMessagePath;
        }

        #endregion

        #region Méthodes privées

        /// <summary>
        /// Retourne le libellé à utiliser lors de la suppression des vues de recettes et dépenses spécifiques
        /// </summary>
        /// <param name="view">Vue</param>
        /// <returns>Libellé de suppression</returns>
        protected override string GetName(OtherCreditCostView view)
        {
            // The view's delete label is the name used in the deletion message.
            return view.DeleteLabel;
        }

        /// <summary>
        /// Supprime les entités associées aux identifiants indiqués en paramètre.
        /// </summary>
        /// <param name="ids">Les identifiants des entités à supprimer.</param>
        /// <param name="businessResult">Le résultat du service de suppression</param>
        protected override void DeleteEntities(List<System.Guid> ids,
                out BusinessResult businessResult)
        {
            // All ids are sent in one service call; the result is handed back to the base class to
            // check.
            businessResult = ServiceProviderHelper<IInputOtherCreditCostService>.Instance.DeleteOtherCreditCosts(ids);
        }
        #endregion
    }
}
