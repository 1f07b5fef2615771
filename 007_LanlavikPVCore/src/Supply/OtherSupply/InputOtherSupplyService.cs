namespace Lanlavik.PV.Core.Supply.OtherSupply
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Supply.OtherSupply;

    using OtherSupplyEntity = Lanlavik.PV.Common.Supply.OtherSupply.OtherSupply;

    /// <summary>
    /// Service d'import des autres supply
    /// </summary>
    public class InputOtherSupplyService : Lanlavik.ServiceModel.ServiceBase, IInputOtherSupplyService
    {
        #region Methods (API non serveurs)

        /// <summary>
        /// Ajout dans le thesaurus d'un autre supply ayant un code spécifique, un nom et un conditionnement normal
        /// </summary>
        /// <param name="otherSupply">Autre supply</param>
        /// <param name="isWarningTestNeeded">Vrai si le test des avertissements est nécessaire, faux sinon</param>
        /// <returns>Résultat final de l'opération (true, false : Exception technique, spRetVal == 0, BusinessViolations : Voir URD)</returns>
        public BusinessResult AddOtherSupply(OtherSupplyEntity otherSupply, bool isWarningTestNeeded = false)
        {
            // Vérification des paramètres
            ParameterHelper.CheckNullParameter(otherSupply, nameof(otherSupply));

            OtherSupplyRuleService otherSupplyRuleService = new OtherSupplyRuleService();
            OtherSupplyDalService otherSupplyDalService = new OtherSupplyDalService();

            // Adding checks with the None info level, so the rules are applied to the whole
            // entity.
            BusinessResult businessResult = otherSupplyRuleService.CheckOtherSupply(otherSupply, OtherSupplyInfoLevels.None, isWarningTestNeeded);

            // Nothing is written when the check reports any violation, and the caller gets the
            // rule result back.
            if (!businessResult.HasViolations())
            {
                businessResult = otherSupplyDalService.AddOtherSupplies(new OtherSupplyCollection
                                                                                   {
                                                                                       otherSupply
                                                                                   }, new OtherSupplyFilter());
            }

            return businessResult;
        }

        /// <summary>
        /// Obtention des autres supply en fonction des infos qu'on souhaite récupérer
        /// </summary>
        /// <param name="otherSupplyFilter">Filtre</param>
        /// <returns>Base Result contenant une collection d'autres supply si réussite ou un code d'erreur sinon</returns>
        public BusinessResult<OtherSupplyCollection> LoadOtherSupplies(OtherSupplyFilter otherSupplyFilter)
        {
            // Vérification des paramètres
            ParameterHelper.CheckNullParameter(otherSupplyFilter, nameof(otherSupplyFilter));

            return OtherSupplyDalService.LoadOtherSupplies(otherSupplyFilter);
        }

        /// <summary>
        /// Modification de la description, catégorie, étiquette et/ou photo d'un autre supply.
        /// Le code ou le conditionnement normal ne peuvent pas être modifiés.
        /// </summary>
        /// <param name="otherSupply">Autre supply et son conditionnement qui ne peut pas être modifié</param>
        /// <param name="otherSupplyInfoLevel">Informations de l'autre supply à modifier</param>
        /// <param name="isWarningTestNeeded">Vrai si le test des avertissements est nécessaire, faux sinon</param>
        /// <returns>Résultat final de l'opération (true, false : Exception technique, spRetVal == 0, BusinessViolations : Voir URD)</returns>
        public BusinessResult UpdateOtherSupply(OtherSupplyEntity otherSupply, OtherSupplyInfoLevels otherSupplyInfoLevel, bool isWarningTestNeeded = false)
        {
            // Vérification des paramètres
            ParameterHelper.CheckNullParameter(otherSupply, nameof(otherSupply));
            ParameterHelper.CheckNullParameter(otherSupplyInfoLevel, nameof(otherSupplyInfoLevel));

            OtherSupplyRuleService otherSupplyRuleService = new OtherSupplyRuleService();
            OtherSupplyDalService otherSupplyDalService = new OtherSupplyDalService();

            BusinessResult businessResult = otherSupplyRuleService.CheckOtherSupply(otherSupply, otherSupplyInfoLevel, isWarningTestNeeded);

            if (!businessResult.HasViolations())
            {
                // The filter carries the info level, so only the requested parts of the entity are
                // written.
                businessResult = otherSupplyDalService.UpdateOtherSupplies(new OtherSupplyCollection
                                                                                      {
                                                                                          otherSupply
                                                                                      }, new OtherSupplyFilter
                                                                                         {
                                                                                             InfoLevels = otherSupplyInfoLevel
                                                                                         });
            }

            return businessResult;
        }

        /// <summary>
        /// Suppression d'autres supply demandés par liste d'identifiants
        /// </summary>
        /// <param name="otherSupplyIds">Identifiants des autres supply à supprimer</param>
        /// <returns>Résultat final de l'opération (true, false : Exception technique, spRetVal == 0, BusinessViolations : Voir URD)</returns>
        public BusinessResult DeleteOtherSupplies(List<Guid> otherSupplyIds)
        {
            // Vérification des paramètres
            ParameterHelper.CheckNullParameter(otherSupplyIds, nameof(otherSupplyIds));

            OtherSupplyDalService otherSupplyDalService = new OtherSupplyDalService();
            BusinessResult businessResult = otherSupplyDalService.DeleteOtherSupplies(otherSupplyIds, new OtherSupplyFilter());

            return businessResult;
        }
        #endregion

        #region Methodes (API serveurs)
        /// <summary>
        /// Chargement de la liste des autres supply suivant un filtre
        /// </summary>
        /// <param name="filter">Filtre de chargement des autres supply</param>
        /// <returns>Liste des autres supply suivant le filtre passé en paramètre</returns>
        public Data.BusinessResult<List<OtherSupplyEntity>> LoadData(OtherSupplyFilter filter)
        {
            Data.BusinessResult<List<OtherSupplyEntity>> loadDataBusinessResult = new Data.BusinessResult<List<OtherSupplyEntity>>();

            Data.BusinessResult<OtherSupplyCollection> otherSupplyBusinessResult = LoadOtherSupplies(filter);
            loadDataBusinessResult.Merge(otherSupplyBusinessResult);

            // Value is copied only on success, so on failure the caller gets the merged violations
            // with no list.
            if (loadDataBusinessResult.IsSuccess)
            {
                loadDataBusinessResult.Value = otherSupplyBusinessResult.Value;
            }

            return loadDataBusinessResult;
        }

        /// <summary>
        /// Fusion de la liste des autres supply
        /// </summary>
        /// <param name="entities">Liste des autres supply à fusionner</param>
        /// <param name="filter">Filtre des autres supply</param>
        /// <returns>Objet BusinessResult contenant le résultat final de l'opération sur les autres supply (true si réussite du fusionnement, false avec les BusinessViolations sinon)</returns>
        public Data.BusinessResult MergeData(List<OtherSupplyEntity> entities, OtherSupplyFilter filter)
        {
            BusinessResult businessResult = null;

            OtherSupplyRuleService otherSupplyRuleService = new OtherSupplyRuleService();

            // A null or empty list returns null rather than a BusinessResult, so callers must
            // allow for a null result.
            if (entities.IsNullOrEmpty())
            {
                return businessResult;
            }

            businessResult = new BusinessResult();

            // Contrôle Unicité des entités
            BusinessResult unicityBusinessResult = otherSupplyRuleService.CheckUnicity(new OtherSupplyCollection(entities), false);

            // Ajout des violations Unicité concernées dans businessResult si besoin
            if (!unicityBusinessResult.AllViolations(BusinessErrorKindsPV.FieldRef.Unicity).IsNullOrEmpty() && unicityBusinessResult.AllViolationsExcept(BusinessErrorKindsPV.FieldRef.Unicity).IsNullOrEmpty())
            {
                // Each entity reference is expected to carry its key under "Id" as a Guid; a
                // different key or type makes this cast fail.
                HashSet<Guid> otherSupplyIds = new HashSet<Guid>(unicityBusinessResult.EntitiesRef.Select(item => (Guid)item.IdEntity["Id"]));
                OtherSupplyCollection otherSupplyToUpdate = new OtherSupplyCollection(entities.Where(otherSupply => otherSupplyIds.Contains(otherSupply.Id)));
                // The full list is passed as the second argument along with the conflicting
                // subset.
                BusinessResult setUnicityBusinessResult = otherSupplyRuleService.SetUnicity(otherSupplyToUpdate, new OtherSupplyCollection(entities));
                businessResult.Merge(setUnicityBusinessResult);
            }
            else if (!unicityBusinessResult.AllViolationsExcept(BusinessErrorKindsPV.FieldRef.Unicity).IsNullOrEmpty())
            {
                businessResult.Merge(unicityBusinessResult);
            }

            // With no violations at all, the list is written straight away with
            // UpdateOtherSupplies and no consistency check.
            if (businessResult.IsSuccess)
            {
                // Pas de contrôle de cohérence => UpdateOtherSupplies  
                BusinessResult updateBusinessResult = new OtherSupplyDalService().UpdateOtherSupplies(new OtherSupplyCollection(entities), filter);
                businessResult.Merge(updateBusinessResult);
            }

            return businessResult;
        }
        #endregion
    }
}
