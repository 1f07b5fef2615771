using System;
using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.List.Burrying
{
    /// <summary>
    /// Service métier de gestion des intrants de type Delais d'enfouissement.
    /// </summary>
    public class InputBurryingDelayService : ServiceModel.ServiceBase, IInputBurryingDelayService
    {
        /// <summary>
        /// Ajoute un délai d'enfouissement.
        /// </summary>
        /// <param name="burryingDelay">Délai d'enfouissement à ajouter.</param>
        /// <param name="businessResult">Le résultat us BusinessResult</param>
        public void AddBurryingDelay(BurryingDelay burryingDelay, out BusinessResult businessResult)
        {
            // The single delay is wrapped in a collection because the rule and data services work
            // on collections.
            BurryingDelayCollection burryingDelayCollection = new BurryingDelayCollection();
            BurryingDelayDalService burryingDelayDalService = new BurryingDelayDalService();
            BurryingDelayRuleService burryingDelayRuleService = new BurryingDelayRuleService();
            BurryingDelayFilter filter = new BurryingDelayFilter();

            businessResult = new BusinessResult();
            burryingDelayCollection.Add(burryingDelay);
            // Validation must run first. Any violation stops the insert, and nothing is written.
            burryingDelayRuleService.CheckBurryingDelays(burryingDelayCollection, businessResult);

            // Warnings alone do not block the insert. Only violations do.
            if (businessResult.HasViolations() == false)
            {
                burryingDelayDalService.AddBurryingDelays(filter, burryingDelayCollection, businessResult);
            }

            // [EvolutionBRH 01-14-2022] Afficher l’avertissement de 10 % N - K2O à un seul endroit
            businessResult.Merge(BurryingDelayRuleService.CheckEfficiencyCoefficient(burryingDelay));
        }

        /// <summary>
        /// Charge la liste des délais d'enfouissement suivant les critères de filtrage.
        /// </summary>
        /// <param name="burryingDelayFilter">Filtre à utiliser pour charger des délais d'enfouissement</param>
        /// <param name="businessResult">Le résultat us BusinessResult</param>
        public BurryingDelayCollection LoadBurryingDelays(BurryingDelayFilter burryingDelayFilter, out BusinessResult businessResult)
        {
            BurryingDelayDalService burryingDelayDalService = new BurryingDelayDalService();

            businessResult = new BusinessResult();
            // The filter is passed on as given. Any null handling is left to the data service.
            return burryingDelayDalService.LoadBurryingDelays(burryingDelayFilter, businessResult);
        }

        /// <summary>
        /// Modifie un délai d'enfouissement.
        /// </summary>
        /// <param name="burryingDelay">Délai d'enfouissement à modifier.</param>
        /// <param name="businessResult">Le résultat us Br</param>
        public void UpdateBurryingDelay(BurryingDelay burryingDelay, out BusinessResult businessResult)
        {
            BurryingDelayCollection burryingDelayCollection = new BurryingDelayCollection();
            BurryingDelayDalService burryingDelayDalService = new BurryingDelayDalService();
            BurryingDelayFilter filter = new BurryingDelayFilter();

            businessResult = new BusinessResult();
            BurryingDelayRuleService burryingDelayRuleService = new BurryingDelayRuleService();
            burryingDelayCollection.Add(burryingDelay);
            // The same validation as for an add runs here. The delay is rechecked before any
            // update is written.
            burryingDelayRuleService.CheckBurryingDelays(burryingDelayCollection, businessResult);

            if (businessResult.HasViolations() == false)
            {
                burryingDelayDalService.UpdateBurryingDelays(filter, burryingDelayCollection, businessResult);
            }

            // [EvolutionBRH 01-14-2022] Afficher l’avertissement de 10 % N - K2O à un seul endroit
            businessResult.Merge(BurryingDelayRuleService.CheckEfficiencyCoefficient(burryingDelay));
        }


        /// <summary>
        /// Supprime un délai d'enfouissement.
        /// </summary>
        /// <param name="burryingDelaysIds">Les ids des BurryingDelay à supprimer.</param>
        /// <param name="businessResult">Le résultat us BusinessResult</param>
        public void DeleteBurryingDelays(List<Guid> burryingDelaysIds, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            BurryingDelayDalService burryingDelayDalService = new BurryingDelayDalService();
            BurryingDelayFilter filter = new BurryingDelayFilter();

            // No rule check runs before a delete. Reference constraint failures surface through
            // the data service's result.
            burryingDelayDalService.DeleteBurryingDelays(filter, burryingDelaysIds, businessResult);
        }

    }
}
