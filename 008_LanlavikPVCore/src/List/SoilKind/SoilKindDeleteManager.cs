using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.List.SoilKind.InputSoilKind;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.List.SoilKind
{
    /// <summary>
    /// Gestionnaire de suppression des types de sol.
    /// </summary>
    public class SoilKindDeleteManager : EntityDeleteManager<Common.List.SoilKind.SoilKind, SoilKindView, Guid>
    {
        /// <summary>
        /// Initialise les propriétés du gestionnaire.
        /// </summary>
        /// <param name="module">Module associé à la fiche ou à la liste,.</param>
        public SoilKindDeleteManager(UIListModule<Common.List.SoilKind.SoilKind, SoilKindView> module)
            : base(module)
        {
            // This prefix selects the resource keys used for the delete confirmation and error
            // messages.
            DeleteMessagesPath = "Core.List.SoilKind";
        }

        #region Overrides EntityDeleteManager<Common.List.SoilKind.SoilKind, SoilKindView,Guid>

        /// <summary>
        /// Supprime la liste des entités identifiées par la liste d'identifiants fournie.
        /// </summary>
        /// <param name="ids">Liste des identifiants des entités à supprimer.</param>
        /// <param name="businessResult">Résultat des opérations qui ont pu être faites lors de la suppression.</param>
        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
        {
            // The whole list of ids is sent in one service call, and per-item failures come back
            // in the business result.
            ServiceProviderHelper<IInputSoilKindService>.Instance.DeleteSoilKinds(ids, out businessResult);
        }

        /// <summary>
        /// Retourne le nom d'une entité.
        /// </summary>
        /// <param name="view">Vue sur une entité associée à la suppression.</param>
        protected override String GetName(SoilKindView view)
        {
            return view.Name;
        }

        /// <summary>
        /// Filtre la liste des entités devant êtres supprimées pour tenir compte des règles métier.
        /// </summary>
        /// <param name="deletedItems">Ensemble des entités que l'on souhaite supprimer.</param>
        /// <returns>Ensemble des entités que l'on peut supprimer.</returns>
        protected override List<SoilKindView> FilterItemsToDelete(List<SoilKindView> deletedItems)
        {
            // System soil types can be deleted only when the solution's customer kind is the
            // publisher. For any other customer kind, items with IsSystem different from 0 are
            // dropped silently and never reach the service.
            if (FunctionManagerClientHelper.GetSolutionCustomerKind() != CustomerKind.Lanlavik)
            {
                return deletedItems.FindAll(item => item.IsSystem == 0);
            }
            return deletedItems;
        }

        /// <summary>
        /// Met à jour la vue après la restitution d'une entité.
        /// </summary>
        /// <param name="view">Vue à mettre à jour.</param>
        /// <remarks>La restitution peut échouer.</remarks>
        protected override void UpdateEntityView(SoilKindView view)
        {
            // After a restitution, the entity is marked hidden instead of being removed from the
            // view.
            if (view.Entity.IsVisible == 1)
            {
                view.Entity.IsVisible = (short) 0;
            }

            // The notification is raised even when IsVisible was already 0, so bound controls
            // still refresh after a restitution that failed.
            SoilKindView.IsVisibleProperty.RaiseProperty(view);
        }

        #endregion
    }
}
