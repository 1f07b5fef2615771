using System;
using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.List.Burrying
{
    /// <summary>
    /// Service métier de gestion des intrants de type Modes d'enfouissement.
    /// </summary>
    public class InputBurryingModeService : ServiceModel.ServiceBase, IInputBurryingModeService
    {
        /// <summary>
        /// Ajoute un mode d'enfouissement.
        /// </summary>
        /// <param name="burryingMode">Mode d'enfouissement à ajouter.</param>
        /// <param name="businessResult">Le résultat us BusinessResult</param>
        public void AddBurryingMode(BurryingMode burryingMode, out BusinessResult businessResult)
        {
            // The single mode is wrapped in a collection because the rule and data services work
            // on collections.
            BurryingModeCollection burryingModeCollection = new BurryingModeCollection();
            BurryingModeRuleService burryingModeRuleService = new BurryingModeRuleService();
            BurryingModeDalService burryingModeDalService = new BurryingModeDalService();
            BurryingModeFilter filter = new BurryingModeFilter();

            businessResult = new BusinessResult();
            burryingModeCollection.Add(burryingMode);
            // This checks name uniqueness, both within the batch and against other modes in the
            // current domain.
            burryingModeRuleService.CheckBurryingModes(burryingModeCollection, businessResult);

            // A duplicate name records a violation, which prevents the insert. A SqlException
            // during the check propagates out of this method.
            if (businessResult.HasViolations() == false)
            {
                burryingModeDalService.AddBurryingModes(filter, burryingModeCollection, businessResult);
            }

            // [EvolutionBRH 01-14-2022] Afficher l’avertissement de 10 % N - K2O à un seul endroit
            businessResult.Merge(BurryingModeRuleService.CheckEfficiencyCoefficient(burryingMode));
        }

        /// <summary>
        /// Charge la liste des modes d'enfouissement suivant les critères de filtrage.
        /// </summary>
        /// <param name="burryingModeFilter">Filtre à utiliser pour charger des modes d'enfouissement</param>
        /// <param name="businessResult">Le résultat us BusinessResult</param>
        public BurryingModeCollection LoadBurryingModes(BurryingModeFilter burryingModeFilter, out BusinessResult businessResult)
        {
            BurryingModeDalService burryingModeDalService = new BurryingModeDalService();

            businessResult = new BusinessResult();
            return burryingModeDalService.LoadBurryingModes(burryingModeFilter, businessResult);
        }

        /// <summary>
        /// Modifie un mode d'enfouissement.
        /// </summary>
        /// <param name="burryingMode">Mode d'enfouissement à modifier.</param>
        /// <param name="businessResult">Le résultat us Br</param>
        public void UpdateBurryingMode(BurryingMode burryingMode, out BusinessResult businessResult)
        {
            BurryingModeCollection burryingModeCollection = new BurryingModeCollection();
            BurryingModeRuleService burryingModeRuleService = new BurryingModeRuleService();
            BurryingModeDalService burryingModeDalService = new BurryingModeDalService();
            BurryingModeFilter filter = new BurryingModeFilter();

            businessResult = new BusinessResult();
            burryingModeCollection.Add(burryingMode);
            // In the database check, the mode's own Id is excluded, so keeping the same name on
            // update does not count as a duplicate.
            burryingModeRuleService.CheckBurryingModes(burryingModeCollection, businessResult);

            if (businessResult.HasViolations() == false)
            {
                // The write is skipped when any violation was recorded.
                burryingModeDalService.UpdateBurryingModes(filter, burryingModeCollection, businessResult);
            }

            // [EvolutionBRH 01-14-2022] Afficher l’avertissement de 10 % N - K2O à un seul endroit
            businessResult.Merge(BurryingModeRuleService.CheckEfficiencyCoefficient(burryingMode));
        }


        /// <summary>
        /// Supprime un mode d'enfouissement.
        /// </summary>
        /// <param name="burryingModeIds">Les ids des modes d'enfouissement à supprimer.</param>
        /// <param name="businessResult">Le résultat us BusinessResult</param>
        public void DeleteBurryingModes(List<Guid> burryingModeIds, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            BurryingModeDalService burryingModeDalService = new BurryingModeDalService();
            BurryingModeFilter filter = new BurryingModeFilter();

            // No rule check runs before a delete. Constraint failures are left to the data layer.
            burryingModeDalService.DeleteBurryingModes(filter, burryingModeIds, businessResult);
        }

    }
}
