using Lanlavik.Data;
using Lanlavik.PV;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Motivation;
using Lanlavik.PV.Core.List.Motivation.InputMotivation;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using Lanlavik.Windows.Data;
using System.Windows;

namespace Lanlavik.PV.Core.List.Motivation
{
    /// <summary>
    /// Gestionnaire de suppression pour les motifs
    /// </summary>
    public class MotivationDeleteManager : EntityDeleteManager<Lanlavik.PV.Common.List.Motivation.Motivation, MotivationView, Guid>
    {
        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="module">Module associé au motif</param>
        public MotivationDeleteManager(UIListModule<Lanlavik.PV.Common.List.Motivation.Motivation, MotivationView> module)
            : base(module)
        {
            // Prefix for the resource keys that the base delete manager uses for reason
            // confirmation and error messages.
            DeleteMessagesPath = "Core.List.Motivation";
        }

        /// <summary>
        /// Récupère le nom à afficher dans la fenêtre de confirmation si nécessaire
        /// </summary>
        /// <param name="view">Vue d'un motif</param>
        /// <returns>nom à afficher dans la fenêtre de confirmation</returns>
        protected override string GetName(MotivationView view)
        {
            return view.Name;
        }

        /// <summary>
        /// Effectue la suppression des entités dans le service
        /// </summary>
        /// <param name="ids">identifiants des entités à supprimer</param>
        /// <param name="businessResult">résultat métier</param>
        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
        {
            // The out parameter is set before the service call, so the caller always gets a result
            // object and not an unassigned one.
            businessResult = new BusinessResult();
            // The wait cursor is shown only while the service deletes the selected ids.
            Hourglass.StartWait();
            ServiceProviderHelper<IInputMotivationService>.Instance.DeleteMotivations(ids, out businessResult);
            Hourglass.StopWait();
        }
    }
}
