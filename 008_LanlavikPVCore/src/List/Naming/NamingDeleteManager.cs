using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Naming;
using Lanlavik.PV.Core.List.Naming.InputNaming;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.List.Naming
{
    /// <summary>
    /// Cette classe permet de gérer la suppression d'un référentiel
    /// </summary>
    public class NamingDeleteManager : EntityDeleteManager<Common.List.Naming.Naming, NamingView, Guid>
    {
        /// <summary>
        /// Constructeur de la classe
        /// </summary>
        /// <param name="module"></param>
        public NamingDeleteManager(PVModule<Common.List.Naming.Naming, NamingView> module): base(module)
        {
            // Prefix under which the base class looks up this list's delete confirmation and
            // result messages.
            this.DeleteMessagesPath = "Core.List.Naming";
        }

        /// <summary>
        /// Récupérer le nom de l'entité
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        protected override string GetName(NamingView view)
        {
            return view.Name;
        }

        /// <summary>
        /// Supprimer les entités associées aux lignes sélectionnées
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        protected override BusinessResult DeleteEntities(List<Guid> ids)
        {
            if (ids.Count > 0)
            {
                // The service is called only when at least one id is selected, so an empty
                // selection never makes a round trip.
                return ServiceProviderHelper<IInputNamingService>.Instance.Delete(ids);
            }
            else
            {
                // An empty result carries no violations, so deleting nothing counts as success.
                return new BusinessResult();
            }
        }

        /// <summary>
        /// Mettre à jour les données de la ligne quand la suppression n'a pas été effectuée
        /// </summary>
        /// <param name="view"></param>
        protected override void UpdateEntityView(NamingView view)
        {
            // Mise à jour de la colonne d'état
            if (view != null)
            {
                // A row that could not be deleted is hidden instead: IsVisible is forced to 0, and
                // the write is skipped when it is already 0.
                if (view.Entity.IsVisible != 0)
                {
                    view.Entity.IsVisible = 0;
                }
                // The entity was changed directly rather than through the view, so the column is
                // refreshed by raising the property by hand, even when the value was already 0.
                NamingView.IsVisibleProperty.RaiseProperty(view);
            }
        }
    }
}
