using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.Constants;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.SoilKind;

namespace Lanlavik.PV.Core.List.SoilKind
{
    using SoilKind = Lanlavik.PV.Common.List.SoilKind.SoilKind;

    /// <summary>
    /// Service for entering soil types: adding and updating are checked for uniqueness first, while
    /// deleting and loading go straight to the data layer.
    /// </summary>
    public class InputSoilKindService : ServiceBase, IInputSoilKindService
    {
        #region Méthodes publiques

        /// <summary>
        /// Pour ajouter un type de sol.
        /// </summary>
        /// <param name="soilKind">Le type de sol à ajouter.</param>
        /// <param name="businessResult">Résultat d'opération.</param>
        public void AddSoilKind(SoilKind soilKind, out BusinessResult businessResult)
        {
            // The out parameter must be assigned on every path, but the uniqueness check below
            // replaces this instance with its own result.
            businessResult = new BusinessResult();

            SoilKindRuleService soilKindRuleService = new SoilKindRuleService();
            // The soil type is written only if this check reports no violations, and the data
            // layer then adds its messages to the same result.
            soilKindRuleService.CheckSoilKindUnicity(soilKind, out businessResult);

            if (!businessResult.HasViolations())
            {
                SoilKindDalService soilKindDalService = new SoilKindDalService();
                SoilKindCollection soilKindCollection = new SoilKindCollection();

                // The data layer works on collections, so the single soil type is wrapped in a
                // one-item collection.
                soilKindCollection.Add(soilKind);

                soilKindDalService.AddSoilKinds(soilKindCollection, businessResult);
            }
        }

        /// <summary>
        /// Pour supprimer des types de sol à l'aide des identifiants.
        /// </summary>
        /// <param name="soilKindIds">Liste des identifiants des types de sol à supprimer.</param>
        /// <param name="businessResult">Résultat d'opération.</param>
        public void DeleteSoilKinds(List<Guid> soilKindIds, out BusinessResult businessResult)
        {
            // No rule check runs before deletion, so the identifiers, even an empty list, go
            // straight to the data layer.
            businessResult = new BusinessResult();

            SoilKindDalService soilKindDalService = new SoilKindDalService();

            soilKindDalService.DeleteSoilKinds(soilKindIds, businessResult);
        }

        /// <summary>
        /// Pour charger les types de sol.
        /// </summary>
        /// <param name="displayOnlyVisibleInList">True s'il ne faut afficher que les types de sol visibles dans les listes.</param>
        /// <param name="businessResult">Résultat d'opération.</param>
        /// <returns>Les types de sol.</returns>
        public SoilKindCollection LoadSoilKinds(bool displayOnlyVisibleInList, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            SoilKindDalService soilKindDalService = new SoilKindDalService();

            // Any problem while loading is reported in the business result rather than by the
            // return value.
            return soilKindDalService.LoadSoilKinds(displayOnlyVisibleInList, businessResult);
        }
        
        /// <summary>
        /// Pour mettre à jour un type de sol existant.
        /// </summary>
        /// <param name="soilKind">Le type de sol à mettre à jour.</param>
        /// <param name="businessResult">Résultat d'opération.</param>
        public void UpdateSoilKind(SoilKind soilKind, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            SoilKindRuleService soilKindRuleService = new SoilKindRuleService();
            // Updating runs the same uniqueness check as adding, and the update is skipped if it
            // reports a violation.
            soilKindRuleService.CheckSoilKindUnicity(soilKind, out businessResult);

            if (!businessResult.HasViolations())
            {
                SoilKindDalService soilKindDalService = new SoilKindDalService();
                SoilKindCollection soilKindCollection = new SoilKindCollection();

                soilKindCollection.Add(soilKind);

                // The result from the uniqueness check is passed on, so data layer messages are
                // added to it.
                soilKindDalService.UpdateSoilKinds(soilKindCollection, businessResult);
            }
        }

        /// <summary>
        /// Ajouter les types de sol manquant (pour ne pas générer un erreur lors de l'utilisation de sol dans le programme)
        /// </summary>
        public void DuplicateSoilKindAspect(out BusinessResult businessResult)
        {
            // This fills in missing soil type aspect records so that later use of a soil type in
            // the program does not fail.
            businessResult = new BusinessResult();
            SoilKindDalService soilKindDalService = new SoilKindDalService();
            // A null filter is passed, so the selection is left entirely to the data layer.
            soilKindDalService.DuplicateSoilKindAspects(null, businessResult);
            
        }
        #endregion
    }
}
