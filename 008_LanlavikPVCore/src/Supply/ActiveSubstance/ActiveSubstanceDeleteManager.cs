using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.PV.Core.Supply.ActiveSubstance.InputActiveSubstance;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Supply.ActiveSubstance
{
    /// <summary>Suppression : Substances actives</summary>
    public class ActiveSubstanceDeleteManager : EntityDeleteManager<Common.Supply.ActiveSubstance.ActiveSubstance, ActiveSubstanceView, Guid>
    {
        #region constructor

        /// <summary>Constructeur</summary>
        /// <param name="module">Module de substance active</param>
        public ActiveSubstanceDeleteManager(UIListModule<Common.Supply.ActiveSubstance.ActiveSubstance, ActiveSubstanceView> module) : base(module)
        { 
            // Delete messages are looked up under this path, so renaming it changes which texts
            // are shown.
            DeleteMessagesPath = "Core.Supply.ActiveSubstance";
        }
        #endregion

        /// <summary>Recherche le nom dans la vue.</summary>
        /// <param name="view">
        /// La vue.
        /// </param>
        /// <returns>
        /// Le nom de la vue.
        /// </returns>
        protected override string GetName(ActiveSubstanceView view)
        {
            return view.Name;
        }

        /// <summary>Met à jour la vue de la substance active.</summary>
        /// <param name="view">
        /// La vue de la substance active.
        /// </param>
        protected override void UpdateEntityView(ActiveSubstanceView view)
        {
            // Each selected view adds its name to NameList, which collects the names of all
            // entities chosen for deletion.
            NameList.Add(view.Name);
        }

        /// <summary>Supprime les entités.</summary>
        /// <param name="ids">
        /// Ids des entités.
        /// </param>
        /// <returns>
        /// Résultat de l'opération. 
        /// </returns>
        protected override BusinessResult DeleteEntities(List<Guid> ids)
        {
            // The finally block stops the wait cursor even when the service call throws, so a
            // failed delete never leaves the hourglass showing.
            try
            {
                Hourglass.StartWait();
                // The whole id list goes to the service in one call, and its BusinessResult is
                // returned unchanged for the base class to report.
                return ServiceProviderHelper<IInputActiveSubstanceService>.Instance.DeleteActiveSubstances(ids);
            }
            finally
            {
                Hourglass.StopWait();
            }
        }
    }
}
