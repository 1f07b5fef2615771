using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Sync;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Common.List.HarvestYear;

namespace Lanlavik.PV.Core.Fertilizing
{
    // ReSharper disable RedundantNameQualifier
    /// <summary>
    /// Synchronisation: service pour la synchronisation des codes Farmstar
    /// </summary>
    public class SyncFarmstarCodeService : SyncPCServiceBase<FarmstarCode, FarmstarCodeCollection, FarmstarCodeFilter>, ISyncFarmstarCodeService // ReSharper restore RedundantNameQualifier
    {
        /// <summary>
        /// Chargement des codes Farmstar
        /// </summary>
        /// <param name="filter">Filtre</param>
        protected override BusinessResult<FarmstarCodeCollection> LoadEntities(FarmstarCodeFilter filter)
        {
            // Passes null as the second argument, so the load does not run on a caller-supplied
            // connection; the same holds for the add, update and delete below.
            return OADDalService.LoadFarmstarCodes(filter, null);
        }

        /// <summary>
        /// Ajout des codes Farmstar
        /// </summary>
        /// <param name="addedEntities">Codes Farmstar à ajouter</param>
        /// <param name="filter">Filtre</param>
        protected override BusinessResult AddEntities(FarmstarCodeCollection addedEntities, FarmstarCodeFilter filter)
        {
            return OADDalService.AddFarmstarCodes(addedEntities, null);
        }

        /// <summary>
        /// Mise à jour des codes Farmstar
        /// </summary>
        /// <param name="updatedEntities">Codes Farmstar à mettre à jour</param>
        /// <param name="filter">Filtre</param>
        protected override BusinessResult UpdateEntities(FarmstarCodeCollection updatedEntities, FarmstarCodeFilter filter)
        {
            return OADDalService.UpdateFarmstarCodes(updatedEntities, null);
        }

        /// <summary>
        /// Suppression des codes Farmstar
        /// </summary>
        /// <param name="deletedEntityIds">Identifiants des codes Farmstar à supprimer</param>
        /// <param name="filter">Filtre</param>
        protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, FarmstarCodeFilter filter)
        {
            return OADDalService.DeleteFarmstarCodes(deletedEntityIds, null);
        }

        /// <summary>
        /// Vérification de l'intégrité des données liées
        /// </summary>
        /// <param name="entities">Collection</param>
        protected override BusinessResult<List<Guid>> CheckLinkedData(FarmstarCodeCollection entities)
        {
            BusinessResult<List<Guid>> businessResult = new BusinessResult<List<Guid>>();

            // An empty collection returns a result with no violations and a null Value, not an
            // empty list; callers must tolerate the null.
            if (entities.Count == 0)
            {
                return businessResult;
            }

            // Vérification du lien avec l'exercice
            new SyncFarmstarCodeRuleService().CheckExistingData(entities, (item) => item.HarvestYearId, new SyncFarmstarCodeMessageParameters { MessageId = CoreMessages.DeletedHarvestYearSyncMessage, ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, CTDef.HarvestYear, HarvestYearCTDef.Id, businessResult);

            // Récupération des identifiants en erreur
            businessResult.Value = new CommonRule().GetViolatedEntityIds(businessResult, HarvestYearCTDef.Id, BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted);

            // Value lists the entities whose harvest year no longer exists, taken from the
            // DescriptionDataDeleted violations recorded on the HarvestYearCTDef.Id key.
            return businessResult;
        }
    }
}
