using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Core.List.Target.InputTarget;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.List.Target
{
    /// <summary>
    /// Represents the class that provide logic of target deletion processus
    /// </summary>
    public class TargetDeleteManager : PV.Common.EntityDeleteManager<Common.List.Target.Target, InputTarget.TargetView, Guid>
    {
        
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="module"></param>
        public TargetDeleteManager(Windows.Data.UIListModule<Common.List.Target.Target, InputTarget.TargetView> module)
            : base(module)
        {
            DeleteMessagesPath = "Core.List.Target";
        }

        /// <summary>
        /// Méthode déclenchée lors de la suppression d'une cible (La cible est déjà dans la table des cibles à supprimer
        /// pour les autres lignes de travail).
        /// Supprimer une cible c'est aussi s'assurer que cette cible ne peut plus être proposée lors de la création de nouvelles lignes de travail
        /// (considérée invisible)
        /// </summary>
        protected override void DeleteEntities(List<Guid> ids, out Lanlavik.Data.BusinessResult businessResult)
        {
            // A fresh result is created here, so violations from earlier calls are never carried
            // into this deletion.
            businessResult = new Lanlavik.Data.BusinessResult();
            // Call service for delete :
            ServiceModel.ServiceProviderHelper<IInputTargetService>.Instance.DeleteTargets(ids, out businessResult);
        }

        /// <summary>
        /// Called for get entity name from view
        /// </summary>
        protected override string GetName(TargetView view)
        {
            return view.Name;
        }

        /// <summary>
        /// Set fields in the view after deletion in database
        /// </summary>
        /// <param name="view"></param>
        protected override void UpdateEntityView(TargetView view)
        {
            // Update current entity in list, mostly for gestion of statut field
            if (view != null)
            {
                // Deletion only hides a target. The row stays in the list and is marked invisible,
                // so the status column can update.
                if ((view.Entity.IsVisible != 0))
                {
                    view.Entity.IsVisible = 0;
                }
                // The change notice is raised even when IsVisible was already 0, so bindings
                // always refresh after a delete.
                TargetView.IsVisibleProperty.RaiseProperty(view);
            }
        }
    }
}
