using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.Data;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Supply.ActiveSubstance
{
    /// <summary>
    /// Service entrant de l'entité ActiveSubstance
    /// </summary>
    public class InputActiveSubstanceService : ServiceBase, IInputActiveSubstanceService, ILoader<Common.Supply.ActiveSubstance.ActiveSubstance, ActiveSubstanceFilter>
    {
        /// <summary>
        /// Service de chargement de substances actives.
        /// </summary>
        /// <param name="filter">Filtre.</param>
        /// <returns>Substances actives.</returns>
        public BusinessResult<ActiveSubstanceCollection> LoadActiveSubstances(ActiveSubstanceFilter filter)
        {
            // The null argument means no connection is passed to the data layer.
            return ActiveSubstanceDalService.LoadActiveSubstances(filter, null);
        }

        /// <summary>
        /// Service d'ajout d'une substance active.
        /// </summary>
        /// <param name="activeSubstance">Substance active à ajouter.</param>
        /// <returns>Résultat du traitement.</returns>
        public BusinessResult AddActiveSubstance(Common.Supply.ActiveSubstance.ActiveSubstance activeSubstance)
        {
            // One substance is wrapped in a collection so the same uniqueness rules and data call
            // as for batches apply.
            BusinessResult businessResult = null;
            ActiveSubstanceCollection activeSubstances = new ActiveSubstanceCollection() { activeSubstance };
            businessResult = ActiveSubstanceRuleService.CheckActiveSubstancesUnicity(activeSubstances);

            // Nothing is written when any uniqueness check fails; the check result is returned as
            // it stands.
            if (businessResult.IsSuccess)
            {
                // On success, the result of the insert replaces the check result.
                businessResult = ActiveSubstanceDalService.AddActiveSubstances(activeSubstances, new ActiveSubstanceFilter(), null);
            }

            return businessResult;
        }

        /// <summary>
        /// Service de mise à jour d'une substance active.
        /// </summary>
        /// <param name="activeSubstance">Substance active à mettre à jour.</param>
        /// <returns>Résultat du traitement.</returns>
        public BusinessResult UpdateActiveSubstance(Common.Supply.ActiveSubstance.ActiveSubstance activeSubstance)
        {
            BusinessResult businessResult = null;
            ActiveSubstanceCollection activeSubstances = new ActiveSubstanceCollection() { activeSubstance };
            // Uniqueness excludes the substance's own Id, so keeping its current name or code does
            // not count as a clash.
            businessResult = ActiveSubstanceRuleService.CheckActiveSubstancesUnicity(activeSubstances);

            if (businessResult.IsSuccess)
            {
                // The update runs only when every check passes; its result replaces the check
                // result.
                businessResult = ActiveSubstanceDalService.UpdateActiveSubstances(activeSubstances, new ActiveSubstanceFilter(), null);
            }

            return businessResult;
        }

        /// <summary>
        /// Service de suppression de substances actives.
        /// </summary>
        /// <param name="activeSubstanceIds">Les identifiants des substances actives à supprimer.</param>
        /// <returns>Résultat du traitement.</returns>
        public BusinessResult DeleteActiveSubstances(List<Guid> activeSubstanceIds)
        {
            // No usage check is made here; deletion goes straight to the data layer.
            return ActiveSubstanceDalService.DeleteActiveSubstances(activeSubstanceIds, new ActiveSubstanceFilter(), null);
        }

        /// <summary>
        /// Service de chargement de la substances active dossier correspondante à une substance active référentielle.
        /// </summary>
        /// <param name="referentialActiveSubstanceId">L'id de la substance active référentielle.</param>
        /// <returns>Substance active dossier.</returns>
        public BusinessResult<Common.Supply.ActiveSubstance.ActiveSubstance> LoadActiveSubstanceFromReferentialActiveSubstance(Guid referentialActiveSubstanceId)
        {
            return ActiveSubstanceDalService.LoadActiveSubstanceFromReferentialActiveSubstance(referentialActiveSubstanceId, null);
        }

        /// <summary>
        /// Retourne la liste des identifiants des substances actives à créer.
        /// </summary>
        /// <returns>Identifiants de substances actives.</returns>
        public BusinessResult<HashSet<Guid>> GetActiveSubstanceIdsToCreate()
        {
            return ActiveSubstanceDalService.GetActiveSubstanceIdsToCreate(null);
        }

        /// <inheritdoc/>
        public BusinessResult<List<Common.Supply.ActiveSubstance.ActiveSubstance>> LoadData(ActiveSubstanceFilter filter)
        {
            var businessResult = new BusinessResult<List<Common.Supply.ActiveSubstance.ActiveSubstance>>();
            // The collection is exposed as a list only when the load succeeded; otherwise the
            // value stays unset and only the violations are passed on.
            var businessResultActiveSubstances = LoadActiveSubstances(filter);
            businessResult.Merge(businessResultActiveSubstances);
            if (businessResult.IsSuccess)
            {
                businessResult.Value = businessResultActiveSubstances.Value;
            }

            return businessResult;
        }
    }
}
