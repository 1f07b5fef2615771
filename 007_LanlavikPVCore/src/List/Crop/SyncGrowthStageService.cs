using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.List.Crop
{
	/// <summary>
	///		<para>
	///		Service de synchronisation de la liste des stades de développement.
	///		</para>
	/// </summary>
    public class SyncGrowthStageService : SyncServiceBase, ISyncGrowthStageService
    {
        #region méthodes

		#region ISyncService
		#region LoadData

        /// <summary>
        /// <para>Charge les données à synchroniser.</para>
        /// </summary>
        /// <param name="syncContext">Contexte compatible IDesynchronizable qui contient les paramètres du chargement.</param>
        /// <param name="addedEntities">liste des entités ajoutées</param>
        /// <param name="updatedEntities">liste des entités Modifiées</param>
        /// <param name="deletedEntityIds">liste des ID des entités supprimées</param>
        /// <param name="businessResult">BusinessResult de l'opération</param>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities,
                    out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");

            GrowthStageCollection growthStageCol = null;

            addedEntities = null;
            updatedEntities = null;
            deletedEntityIds = null;
            businessResult = new BusinessResult();

            GrowthStageFilter filter = new GrowthStageFilter
            {
                FilterInfoLevels = FilterInfoLevels.BasicInfos,
                SyncFilter = syncContext.Parameters
            };

            //recuperation des entités ajoutées
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            // CurrentSyncContext is static and shared. Each load reuses the same filter, and only
            // SyncAction changes which rows LoadGrowthStages returns, so every load must be
            // preceded by setting SyncAction.
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Insert;

            addedEntities = new CropDalService().LoadGrowthStages(filter, null, businessResult);

            //recuperation des entités Modifiées
            if (!businessResult.HasViolations())
            {
                // Updated and deleted stages load only if the earlier loads raised no violation.
                // Otherwise their out values stay null.
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;
                updatedEntities = new CropDalService().LoadGrowthStages(filter, null, businessResult);
            }

            //recuperation des entités supprimées
            if (!businessResult.HasViolations())
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Delete;
                growthStageCol = new CropDalService().LoadGrowthStages(filter, null, businessResult);
                // Select is lazy, so the Ids are read from growthStageCol only when the caller
                // enumerates deletedEntityIds.
                deletedEntityIds = growthStageCol.Select((growthStage) => growthStage.Id);
            }

            return syncContext;
        }
		#endregion
		#region UpdateData

        /// <summary>
        /// <para>Met à jour les données modifiées sur le client sur la charge client.</para>
        /// </summary>
        /// <param name="syncContext">Contexte compatible IDesynchronizable qui contient les paramètres du chargement.</param>
        /// <param name="addedEntities">liste des entités ajoutées en caisse client à enregistrer sur la charge client.</param>
        /// <param name="updatedEntities">liste des entités Modifiéees à enregistrer sur la charge client.</param>
        /// <param name="deletedEntityIds">liste des ID des entités supprimées à supprimer sur la charge client.</param>
        /// <param name="switchedEntityIds">les ID des entitiés qui ont été switchées à mettre à jour sur la charge client.</param>
        /// <param name="businessResult">BusinessResult de l'opération</param>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities,
								IEnumerable updatedEntities, IEnumerable deletedEntityIds,
								Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
			ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
			ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
			ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

			businessResult = new BusinessResult();
			BusinessResult tempBusinessResult = new BusinessResult();
            BusinessResult businessCheckResult = new BusinessResult();
            UpdateDataResult updateDataResult = new UpdateDataResult();
            // Despite its name, updatedEntitiesCol holds the added stages, and
            // updatedEntitiesToAddCol holds the updated ones.
            GrowthStageCollection updatedEntitiesCol = new GrowthStageCollection(addedEntities.Cast<GrowthStage>());
            GrowthStageCollection updatedEntitiesToAddCol = new GrowthStageCollection(updatedEntities.Cast<GrowthStage>());

            //Element to delete
            List<Guid> deletedEntityIdsList = deletedEntityIds.Cast<Guid>().ToList();

            GrowthStageCollection entitiesToAdd = new GrowthStageCollection();
            GrowthStageFilter loadingFilter = new GrowthStageFilter { FilterInfoLevels = FilterInfoLevels.BasicInfos };
            GrowthStageFilter saveFilter;
            CropDalService cropDalService = new CropDalService();
			CommonRule commonRule = new CommonRule();
            CommonRuleService commonRuleService = new CommonRuleService();
            CropRuleService cropRuleService = new CropRuleService();

            List<Guid> growthStageIdsToRecreate = new List<Guid>();
            List<Guid> existingGrowthStageIds = new List<Guid>();

            SyncSqlQueryService.CurrentSyncContext = syncContext;
            // CallerKind stays Sync for this whole call and is reset at the end. An exception
            // thrown before that reset leaves it set to Sync.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Sync;

            //suppresion des entités des entités dont l'id est dans la liste deletedEntityIdsList
            if (EnumerableHelper.IsNotNullOrEmpty(deletedEntityIdsList))
            {
                // Deletion violations go into tempBusinessResult, not businessResult. A stage
                // still in use therefore does not fail the sync and is recreated below instead.
                CropDalService.DeleteGrowthStages(new List<Guid>(deletedEntityIdsList), loadingFilter, null, tempBusinessResult);
            }

            //On vérifie que les codes d'erreur EntityRef_UsingError ne concernent pas des entités qui ont
            //ete supprimees pour raisons metier mais que l'on veut qualifier dans la charge caisse client
            // par un recalcul des enregistrements (contexte d’harmonisation intégrations)
            // Dans ce cas les 'entitiés sont recrées
            growthStageIdsToRecreate = commonRule.GetViolatedEntityIds(tempBusinessResult, "Id", BusinessErrorKindsPV.EntityRef.UsingError);

            if (growthStageIdsToRecreate != null && growthStageIdsToRecreate.Any())
            {
                SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.NoAutomaticFilter;
                saveFilter = new GrowthStageFilter
                {
                    SyncFilter = new SyncFilter { IdsToLoad = growthStageIdsToRecreate },
                    FilterInfoLevels = FilterInfoLevels.BasicInfos
                };
                // Stages whose deletion failed with EntityRef UsingError are still referenced on
                // the client. They are reloaded with the automatic sync filter off, so they are
                // loaded by Id alone, and returned in EntitiesToAdd to be recreated.
                entitiesToAdd.AddRange(cropDalService.LoadGrowthStages(saveFilter, null, businessResult));

                // Recreated stages are taken out of the delete list so that DeletedEntitiesCount
                // only counts stages that were really removed.
                if (EnumerableHelper.IsNotNullOrEmpty(deletedEntityIdsList))
                    deletedEntityIdsList.RemoveAll(undeletedGrowthStageId => growthStageIdsToRecreate.Contains(undeletedGrowthStageId));

                // The loading mode is put back to Automatic because CurrentSyncContext is shared
                // static state, and later loads in this sync would otherwise skip the automatic
                // filter.
                SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Automatic;
            }
            else
            {
                businessResult.Merge(tempBusinessResult);
            }

            //On vérifie que l'entité n'existait pas déjà, cas des mises à jour en masse des synchro "preload"
            if (EnumerableHelper.IsNotNullOrEmpty(updatedEntitiesCol))
            {
                // A preload sync can send as "added" stages that already exist here. Those are
                // moved to the update list and removed from the add list, so AddGrowthStages never
                // inserts an Id twice.
                existingGrowthStageIds = commonRuleService.GetExistingIds(updatedEntitiesCol.Select(item => item.Id).ToList(),
                                                                          "PV.GrowthStage", "Id", null, businessCheckResult);

                businessResult.Merge(businessCheckResult);

                if (!businessCheckResult.HasViolations() && existingGrowthStageIds != null && existingGrowthStageIds.Any())
                {
                    // Recupere les entités en erreuer MasterData_AlrealdyExistEntity pour les convertir en entites à mettre à jour
                    updatedEntitiesToAddCol.AddRange(updatedEntitiesCol.Where(item => existingGrowthStageIds.Contains(item.Id)));
                    // Supprime les entités en erreur MasterData_AlrealdyExistEntity (pour qu'elle ne soit pas crées)
                    updatedEntitiesCol.RemoveAll(item => existingGrowthStageIds.Contains(item.Id));
                }
            }

            // The FertiCalcNeed check runs only for non-User data. It checks updatedEntities as
            // received, not the stages moved in from the add list.
            if (syncContext.DataKind != DataKinds.User)
            {
                //verification que l'on a toutes les entitées necessaire au calcul des FertiCalcNeed, si ce n'est pas le cas il faut tous les lencer.
                foreach (GrowthStage entity in updatedEntities)
                {
                    // Violations merged here make IsSuccess false, which blocks both the update
                    // and the add below.
                    tempBusinessResult = cropRuleService.CheckFertiCalcNeedForGrowthStage(entity);
                    businessResult.Merge(tempBusinessResult);
                }
            }

            //Si toutes les opérations se sont bien déroulées, mise à jour des entités sur la caisse
            if (businessResult.IsSuccess && EnumerableHelper.IsNotNullOrEmpty(updatedEntitiesToAddCol))
            {
                BusinessResult saveResult = new BusinessResult();
                // Updates run before adds. Both require no violation so far, so a failed update
                // also stops the adds and the domain copy.
                cropDalService.UpdateGrowthStages(updatedEntitiesToAddCol, loadingFilter, null, saveResult);
                businessResult.Merge(saveResult);
            }

            //ajout des entités dans la base de la caisse
            if (businessResult.IsSuccess && EnumerableHelper.IsNotNullOrEmpty(updatedEntitiesCol))
            {
                BusinessResult saveResult = new BusinessResult();
                cropDalService.AddGrowthStages(updatedEntitiesCol, loadingFilter, saveResult);
                businessResult.Merge(saveResult);

                if (SyncGrowthStageService.NeedUpdateLockedUserData)
                {
                    AddUserDomainGrowthStages(businessResult);
                }
            }

            updateDataResult.EntitiesToAdd = entitiesToAdd;
            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            // The counts are taken after existing Ids were moved from added to updated and
            // recreated Ids were removed from deleted.
            updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = updatedEntitiesCol.Count;
            updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = deletedEntityIdsList.Count;
            updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedEntitiesToAddCol.Count;

            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Default;

            return updateDataResult;
        }

        /// <summary>
        /// Indicateur interne : Vrai si les meta-référentiels vérouillés doivent être mis à jour
        /// </summary>
        public static bool NeedUpdateLockedUserData
        {
            get
            {
                // True only when the SynchronizationCode is InstallApplication or MAJ. A missing
                // context or an empty code returns false before EnumValueOf is called.
                return SyncSqlQueryService.CurrentSyncContext != null && !string.IsNullOrEmpty(SyncSqlQueryService.CurrentSyncContext.SynchronizationCode)
                    && (EnumHelperPV.EnumValueOf<TaskPVKind>(SyncSqlQueryService.CurrentSyncContext.SynchronizationCode) == TaskPVKind.InstallApplication ||
                        EnumHelperPV.EnumValueOf<TaskPVKind>(SyncSqlQueryService.CurrentSyncContext.SynchronizationCode) == TaskPVKind.MAJ);
            }
        }

        private static void AddUserDomainGrowthStages(BusinessResult businessResult)
        {
            if (businessResult.IsSuccess)
            {
                // Walks every domain except the reference domain in ascending Id order, using
                // MIN(DomainId) greater than the current one until it returns NULL. For domains 3,
                // 7 and 12 the loop runs three times and then stops. A domain with no crops gets
                // an empty species list, and nothing is inserted for it.
                const string query = @"
                    DECLARE @DomainId int;
                    
                    DECLARE @DomainIds TABLE (DomainId int);
                    INSERT INTO @DomainIds
                    	SELECT Id FROM PV.Domain D WHERE Id <> @LanlavikDomainId ORDER BY Id;
                    
                    -- Initialisation : premier DomainId
                    SELECT @DomainId = MIN(DomainId) FROM @DomainIds;
                    
                    WHILE @DomainId IS NOT NULL
                    BEGIN
                    
                    	DECLARE @BotanicalSpeciesListe TABLE (BotanicalSpeciesId int);
                    	DECLARE @GrowthStageRef TABLE (
                    		Id uniqueidentifier NOT NULL,
                    		DomainId int NOT NULL,
                    		BotanicalSpeciesId int NOT NULL,
                    		NationalId uniqueidentifier NULL,
                    		Name nvarchar(200) NOT NULL,
                    		Code nvarchar(200) NULL,
                    		GrowthStageOrder int NOT NULL,
                    		SIEXCode nvarchar(40) NULL,
                    		primary key clustered (Id asc));
                    	
                    	-- Obtient la liste des Especes bota du Domaine Client
                    	INSERT INTO @BotanicalSpeciesListe
                    		SELECT H.BotanicalSpeciesId
                    		FROM PV.Crop C
                    			INNER JOIN PV.Harvest H ON H.Id = C.CropId AND H.DomainId = C.DomainId
                    		WHERE
                    			C.DomainId = @DomainId
                    		GROUP BY H.BotanicalSpeciesId
                    	
                    	-- Obtient les stades referentiel selon la liste des especes bota utilisées sur le Domaine Client
                    	INSERT INTO @GrowthStageRef
                    		SELECT *
                    		FROM PV.GrowthStage
                    		WHERE 
                    			DomainId = @LanlavikDomainId
                    			AND BotanicalSpeciesId IN (select BotanicalSpeciesId from @BotanicalSpeciesListe)
                    	
                    	-- Mets à jour les stades manquants sur le Domaine Client
                    	MERGE PV.GrowthStage as G
                    	USING (SELECT Id ,DomainId ,BotanicalSpeciesId ,NationalId ,Name ,Code ,GrowthStageOrder ,SIEXCode FROM @GrowthStageRef) as G_R
                    		ON (G.CODE = G_R.Code OR (G.CODE IS NULL AND G_R.Code IS NULL)) AND G.BotanicalSpeciesId = G_R.BotanicalSpeciesId AND G.NationalId = G_R.Id AND G.DomainId = @DomainId
                    	WHEN NOT MATCHED BY TARGET THEN
                    		INSERT (Id, DomainId, BotanicalSpeciesId, NationalId, Name, Code, GrowthStageOrder, SIEXCode) 
                    		VALUES(NEWID(), @DomainId, G_R.BotanicalSpeciesId, G_R.Id, G_R.Name, G_R.Code, G_R.GrowthStageOrder, NULL);
                    	
                    	--raz
                    	DELETE @BotanicalSpeciesListe;
                    	DELETE @GrowthStageRef;

                    	-- Passer au DomainId suivant
                        SELECT @DomainId = MIN(DomainId) FROM @DomainIds
                        WHERE DomainId > @DomainId;
                    
                    END;
                    ";

                // Runs only after the added stages were saved and only when
                // NeedUpdateLockedUserData is true, so reference stages just added are already
                // present when they are copied to each client domain.
                using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect())
                {
                    connect.Open();
                    using (Microsoft.Data.SqlClient.SqlCommand command = (Microsoft.Data.SqlClient.SqlCommand)connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        #endregion
        #endregion //ISyncService

        #endregion //méthodes
    }
}
