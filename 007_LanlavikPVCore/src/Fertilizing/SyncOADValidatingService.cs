using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Rules;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Sync;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Rules;

namespace Lanlavik.PV.Core.Fertilizing
{
    // ReSharper disable RedundantNameQualifier
    /// <summary>
    /// Synchronisation: service pour la synchronisation des OADValidatings
    /// </summary>
    public class SyncOADValidatingService : SyncPCServiceBase<PV.Common.Fertilizing.OADValidating, OADValidatingCollection, OADValidatingFilter>, ISyncOADValidatingService // ReSharper restore RedundantNameQualifier
    {
        /// <summary>
        /// Chargement des OADValidatings
        /// </summary>
        /// <param name="filter">Filtre</param>

        protected override BusinessResult<OADValidatingCollection> LoadEntities(OADValidatingFilter filter)
        {
            return OADValidatingDalService.LoadOADValidatings(filter, null);
        }

        /// <summary>
        /// Ajout des OADValidatings
        /// </summary>
        /// <param name="addedEntities">OADValidatings à ajouter</param>
        /// <param name="filter">Filtre</param>
        protected override BusinessResult AddEntities(OADValidatingCollection addedEntities, OADValidatingFilter filter)
        {
            return OADValidatingDalService.AddOADValidatings(addedEntities, null);
        }

        /// <summary>
        /// Mise à jour des OADValidatings
        /// </summary>
        /// <param name="updatedEntities">Misée à jour OADValidatings à mettre à jour</param>
        /// <param name="filter">Filtre</param>
        protected override BusinessResult UpdateEntities(OADValidatingCollection updatedEntities, OADValidatingFilter filter)
        {
            return OADValidatingDalService.UpdateOADValidatings(updatedEntities, null);
        }


        /// <summary>
        /// Suppression des OADValidatings
        /// </summary>
        /// <param name="deletedEntityIds">Identifiants des OADValidatings à supprimer</param>
        /// <param name="filter">Filtre</param>
        protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, OADValidatingFilter filter)
        {
            return OADValidatingDalService.DeleteOADValidatings(deletedEntityIds, null);
        }

        /// <summary>
        /// Vérification des éventuelles adaptations à faire
        /// </summary>
        /// <param name="entities">Collection</param>
        protected override BusinessResult<Dictionary<Guid, Guid>> CheckSwitchableEntities(OADValidatingCollection entities)
        {
            BusinessResult<Dictionary<Guid, Guid>> businessResult = new BusinessResult<Dictionary<Guid, Guid>>();
            businessResult.Value = new Dictionary<Guid, Guid>();
            BusinessResult<Guid> resultOADValidatingUnicity = null;

            foreach (PV.Common.Fertilizing.OADValidating oADValidating in entities)
            {
                // Vérification de l'unicité d'une OAD en fonction de son type, de l'ID millésime et de l'exploitation
                resultOADValidatingUnicity = SyncOADValidatingRuleService.CheckOADValidatingUnicity(oADValidating);

                businessResult.Merge(resultOADValidatingUnicity);
                if (businessResult.IsSuccess == false)
                {
                    break;
                }

                // Maps each incoming Id to the Id of the existing duplicate row; an Id already in
                // the map keeps its first target.
                if (GuidHelper.IsNullOrEmpty(resultOADValidatingUnicity.Value) == false && businessResult.Value.ContainsKey(oADValidating.Id) == false)
                {
                    // Alimentationdu tableau
                    businessResult.Value.Add(oADValidating.Id, resultOADValidatingUnicity.Value);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Vérification de l'intégrité des données liées
        /// </summary>
        /// <param name="entities">Collection</param>
        protected override BusinessResult<List<Guid>> CheckLinkedData(OADValidatingCollection entities)
        {
            BusinessResult<List<Guid>> businessResult = new BusinessResult<List<Guid>>();
            businessResult.Value = new List<Guid>();
            BusinessResult checkLinkedDataResult = null;

            CommonRule commonRule = new CommonRule();

            // Vérification des règles de gestion mises en place lors d'une suppression d'OADValidating
            checkLinkedDataResult = new SyncOADValidatingRuleService().CheckLinkedData(entities);

            // Only entities with DescriptionDataDeleted violations on the "Id" key are returned;
            // Value stays an empty list when there are none.
            if (checkLinkedDataResult.HasViolations())
            {
                businessResult.Merge(checkLinkedDataResult);
                businessResult.Value.AddRange(commonRule.GetViolatedEntityIds(checkLinkedDataResult, "Id", new int[] { BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }));
            }

            return businessResult;
        }

        /// <summary>
        /// Ajout des tables nécessaires à la synchronisation
        /// </summary>
        /// <param name="syncContext">Contexte de synchronisation</param>
        public static string AddJoinCTTable(SyncContext syncContext)
        {
            // Joining on DomainId as well keeps farms from another domain from matching.
            return @"   INNER JOIN PV.Farm ON (PV.OADValidating.FarmId = PV.Farm.FarmId AND PV.OADValidating.DomainId = PV.Farm.DomainId)";
        }

        /// <summary>
        /// Ajout des filtres concernant la table PV.Farm pour la synchronisation
        /// </summary>
        /// <param name="syncContext">Contexte de synchronisation</param>
        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            // The final true argument is passed to GetFarmGroupFilterQueries unchanged; its effect
            // depends on that helper.
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", true);
        }
    }
}
