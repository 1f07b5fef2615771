/*
 * Inserts crops in bulk and holds the SQL text used for crop upserts, visibility changes, usage
 * checks and deletions within this data-access class. AddCrops opens one data-access session for
 * the whole collection. For each crop it adds the aspect, creates or updates the matching harvest,
 * and inserts the crop row with yields converted to reference units. It then copies global growth
 * stages when the species has no internal ones, writes export data, and stores PER associations
 * when the rights allow it. The session is completed only when the sole violations, if any, are of
 * the EntityRef.UsingError kind. Phyto uses for the collected national crop ids are refreshed
 * afterwards, outside that session. The static properties read the ambient service and
 * synchronization contexts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.Rights;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Phyto;

using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Supply.Phyto;

using Lanlavik.PV.Common.Settings;


namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// Fournit les méthodes pour accéder aux couches de données pour l'entité sur les cultures
    /// </summary>
    public partial class CropDalService
    {
        #region fields
        private const string AddCropsQuery = @"INSERT INTO PV.Crop (CropId,EDISowingPeriodCode, EDISpeciesQualifierCode, DomainId,ImageId,UnitId, NationalCropId, IsPerennial, ObjectiveYield, EstimatedSowingDate, EstimatedHarvestDate, FertiCropId,PACCropId,IsVisible,AspectId,Code,CodeRN,CropDestinationId,ResiduesId,DestructionModeId,RegrowthId,MinistryCode,PACSpecificationId, ResidueYield, ResidueYieldUnitId, IsExportMethodWithCropResidue, IsExportedGrapeStalks, SiexCode)
VALUES (@CropId, @EDISowingPeriodCode, @EDISpeciesQualifierCode, @DomainId,@ImageId,@UnitId,@NationalCropId, @IsPerennial, @ObjectiveYield, @EstimatedSowingDate, @EstimatedHarvestDate, @FertiCropId,@PACCropId,@IsVisible,@AspectId,@Code,@CodeRN,@CropDestinationId,@ResiduesId,@DestructionModeId,@RegrowthId,@MinistryCode,@PACSpecificationId, @ResidueYield, @ResidueYieldUnitId, @IsExportMethodWithCropResidue, @IsExportedGrapeStalks, @SiexCode);";

        /// <summary>
        /// Upsert of one residue value keyed on crop, ferti element, residue and domain. The
        /// existence test makes a second call with the same four keys overwrite Residue instead of
        /// adding a duplicate row.
        /// </summary>
        private const string UpdateResidueQuery = @"
IF EXISTS (
    SELECT PV.Crop_CropResidue.CropId
    FROM PV.Crop_CropResidue
    WHERE PV.Crop_CropResidue.CropId = @CropId
    AND PV.Crop_CropResidue.FertiElementId = @FertiElementId
    AND PV.Crop_CropResidue.CropResidueId = @CropResidueId
    AND PV.Crop_CropResidue.DomainId = @DomainId
)
BEGIN
    UPDATE PV.Crop_CropResidue
    SET Residue = @Residue
    WHERE PV.Crop_CropResidue.CropId = @CropId
    AND PV.Crop_CropResidue.FertiElementId = @FertiElementId
    AND PV.Crop_CropResidue.CropResidueId = @CropResidueId
    AND PV.Crop_CropResidue.DomainId = @DomainId
END
ELSE
BEGIN
    INSERT INTO PV.Crop_CropResidue (CropId, FertiElementId, CropResidueId, DomainId, Residue) 
    VALUES (@CropId, @FertiElementId, @CropResidueId, @DomainId, @Residue)
END ;";

        /// <summary>
        /// Same upsert pattern as the residue query, applied to MeadowExport in
        /// PV.Crop_CropDestination and keyed on crop, ferti element, destination and domain.
        /// </summary>
        private const string UpdateMeadowExportQuery = @"
IF EXISTS
(
    SELECT PV.Crop_CropDestination.CropId
    FROM PV.Crop_CropDestination
    WHERE PV.Crop_CropDestination.CropId = @CropId
    AND PV.Crop_CropDestination.FertiElementId = @FertiElementId
    AND PV.Crop_CropDestination.CropDestinationId = @CropDestinationId
    AND PV.Crop_CropDestination.DomainId = @DomainId
)
BEGIN
    UPDATE PV.Crop_CropDestination
    SET MeadowExport = @MeadowExport
    WHERE PV.Crop_CropDestination.CropId = @CropId
    AND PV.Crop_CropDestination.FertiElementId = @FertiElementId
    AND PV.Crop_CropDestination.CropDestinationId = @CropDestinationId
    AND PV.Crop_CropDestination.DomainId = @DomainId
END
ELSE
BEGIN
    INSERT INTO PV.Crop_CropDestination (CropId, FertiElementId, CropDestinationId, DomainId, MeadowExport)
    VALUES (@CropId, @FertiElementId, @CropDestinationId, @DomainId, @MeadowExport)
END ;";

        /// <summary>
        /// Targets the harvest whose Id equals the crop id, since a crop and its harvest share the
        /// same key (see CreateHarvestFromCrop).
        /// </summary>
        private const string SetIsVisibleForHarvestQuery = 
@"UPDATE PV.Harvest 
SET IsVisible = @IsVisible
WHERE PV.Harvest.Id = @CropId 
AND DomainId = @DomainId;";

        /// <summary>
        /// Sets IsCustom on a single harvest of the current domain, selected by its id.
        /// </summary>
        private const string SetIsCustomForHarvestQuery =
@"UPDATE PV.Harvest 
SET IsCustom = @IsCustom 
WHERE PV.Harvest.Id = @Id 
AND DomainId = @DomainId";

        /// <summary>
        /// Returns a single scalar, 1 when at least one plot of the domain points to the crop and 0
        /// otherwise, so the caller can read it as a flag.
        /// </summary>
        private const string IsCropUsedByPlotQuery =
@"IF EXISTS (SELECT PV.Plot.Id
FROM PV.Plot
WHERE PV.Plot.CropId = @CropId
AND PV.Plot.DomainId = @DomainId)
    SELECT 1
ELSE
    SELECT 0;";

        private const string UpdateHarvestsAndSeedsVisibilityForLastNotVisibleCropWithThisBotaSpeQuery =
@"IF NOT EXISTS (
SELECT 1 FROM PV.Crop
INNER JOIN PV.Harvest ON PV.Crop.CropId = PV.Harvest.Id	
INNER JOIN PV_System.BotanicalSpecies ON PV.Harvest.BotanicalSpeciesId = PV_System.BotanicalSpecies.Id
WHERE PV.Crop.IsVisible = 1
AND PV_System.BotanicalSpecies.Id = @BotanicalSpecyId
AND PV.Crop.DomainId = @DomainId
AND PV.Harvest.DomainId = @DomainId)
BEGIN
    -- on masque les produits récoltés de cette espèce botanique
    UPDATE PV.Harvest SET IsVisible = 0
    WHERE PV.Harvest.BotanicalSpeciesId = @BotanicalSpecyId
    AND DomainId = @DomainId;

    -- et on masque les semences de cette espèce botanique 
    UPDATE PV.Supply SET PV.Supply.IsVisible = 0 
    FROM PV.Supply
        INNER JOIN PV.Seed ON PV.Supply.Id = PV.Seed.SeedId
        INNER JOIN PV.Variety ON PV.Seed.VarietyId = PV.Variety.VarietyId
        INNER JOIN PV.Harvest ON PV.Harvest.Id = PV.Variety.VarietyId
    WHERE PV.Harvest.BotanicalSpeciesId	= @BotanicalSpecyId
        AND PV.Supply.DomainId = @DomainId
        AND PV.Seed.DomainId = @DomainId
        AND PV.Variety.DomainId = @DomainId
        AND PV.Harvest.DomainId = @DomainId
END;";

        /// <summary>
        /// Uses the same guard as the hiding query but returns the affected seed ids instead of
        /// updating. When a visible crop of the species remains, no result set is produced at all.
        /// </summary>
        private const string SelectSeedIdsForLastNotVisibleCropWithThisBotaSpe =
@"IF NOT EXISTS (
SELECT 1 FROM PV.Crop
INNER JOIN PV.Harvest ON PV.Crop.CropId = PV.Harvest.Id	
INNER JOIN PV_System.BotanicalSpecies ON PV.Harvest.BotanicalSpeciesId = PV_System.BotanicalSpecies.Id
WHERE PV.Crop.IsVisible = 1
AND PV_System.BotanicalSpecies.Id = @BotanicalSpecyId
AND PV.Crop.DomainId = @DomainId
AND PV.Harvest.DomainId = @DomainId)
BEGIN
    SELECT PV.Seed.SeedId AS SeedId
    FROM PV.Supply
        INNER JOIN PV.Seed ON PV.Supply.Id = PV.Seed.SeedId
        INNER JOIN PV.Variety ON PV.Seed.VarietyId = PV.Variety.VarietyId
        INNER JOIN PV.Harvest ON PV.Harvest.Id = PV.Variety.VarietyId
    WHERE PV.Harvest.BotanicalSpeciesId	= @BotanicalSpecyId
        AND PV.Supply.DomainId = @DomainId
        AND PV.Seed.DomainId = @DomainId
        AND PV.Variety.DomainId = @DomainId
        AND PV.Harvest.DomainId = @DomainId
END;";

        /// <summary>
        /// Copies the default PAC specification from the referenced national variety, reading that
        /// variety from the Lanlavik domain.
        /// </summary>
        private const string SetDefaultPACSpecificationIdForVarietyQuery =
@"UPDATE V 
SET V.DefaultPACSpecificationId = RV.DefaultPACSpecificationId
FROM PV.Variety V
INNER JOIN PV.Harvest H on V.VarietyId = H.Id
INNER JOIN PV.Variety RV on V.NationalVarietyId = RV.VarietyId
WHERE
V.DomainId = @DomainId
AND H.BotanicalSpeciesId = @BotanicalSpeciesId
AND RV.DomainId = @LanlavikDomainId;";

        private const string SetIsVisibleForCropQuery =
@"UPDATE C
SET C.IsVisible = @Visibility
FROM @CropIds CIds
INNER JOIN PV.Crop C ON CIds.Id = C.CropId AND C.DomainId = @DomainId;";

        private const string IsCropWithSameBotaSpeStillExistingQuery = 
@"SELECT C.CropId
FROM PV.Harvest H
INNER JOIN PV.Crop C ON H.Id = C.CropId
WHERE C.DomainId = @DomainId
AND H.BotanicalSpeciesId = @EBId
AND H.Id NOT IN (SELECT Id FROM @CropIds);";

        /// <summary>
        /// Removes the residue rows of every listed crop in the domain. It is an ordinary delete,
        /// so crops with no residue rows simply affect nothing.
        /// </summary>
        private const string DeleteCropResiduesQuery =
@"DELETE 
FROM PV.Crop_CropResidue
WHERE PV.Crop_CropResidue.CropId IN (SELECT Id FROM @CropIds) 
AND PV.Crop_CropResidue.DomainId = @DomainId;";

        /// <summary>
        /// Removes the destination/meadow-export rows of every listed crop in the domain.
        /// </summary>
        private const string DeleteCropDestinationsQuery =
@"DELETE 
FROM PV.Crop_CropDestination 
WHERE PV.Crop_CropDestination.CropId IN (SELECT Id FROM @CropIds) 
AND PV.Crop_CropDestination.DomainId = @DomainId;";

        /// <summary>
        /// Deletes seed filter settings for the species of the listed crops, but only for species
        /// that no crop outside the list still uses in the domain. Example: if crops A and B share
        /// a species and only A is listed, B keeps the species in use and its settings stay.
        /// </summary>
        private const string DeleteSeedFilterSettingsIfBotaSpeUnusedQuery =
@"DELETE PV.SeedFilterSettings_BotanicalSpecies
FROM PV.SeedFilterSettings_BotanicalSpecies
INNER JOIN PV.Harvest ON PV.SeedFilterSettings_BotanicalSpecies.BotanicalSpeciesId = PV.Harvest.BotanicalSpeciesId
INNER JOIN PV.Crop ON PV.Crop.CropId = PV.Harvest.Id
WHERE PV.Harvest.Id IN (SELECT id FROM @CropIds) 
AND PV.Harvest.DomainId = @DomainId
AND PV.SeedFilterSettings_BotanicalSpecies.DomainId = @DomainId
AND PV.Harvest.BotanicalSpeciesId NOT IN (
    SELECT DISTINCT PV.Harvest.BotanicalSpeciesId 
    FROM PV.Harvest 
    INNER JOIN PV.Crop ON PV.Crop.CropId = PV.Harvest.Id
    WHERE PV.Harvest.Id not in (SELECT id FROM @CropIds) 
    AND PV.Harvest.DomainId = @DomainId);";

        /// <summary>
        /// Gathers the ids of listed crops referenced anywhere: plots as current or next crop,
        /// action supports, ferti plots (crop, previous, penultimate or undersown), ceiling groups,
        /// delivery-note spreadings, active-substance restrictions and excluded-crop
        /// specifications. UNION ALL keeps duplicates, so a crop used in two places appears twice.
        /// </summary>
        private const string IsCropsUsedQuery = @"SELECT DISTINCT CropId
FROM PV.Plot
WHERE PV.Plot.CropId IN (SELECT id FROM @cropIds)
AND DomainId = @DomainId

UNION ALL

SELECT DISTINCT NextCropId
FROM PV.Plot
WHERE PV.Plot.NextCropId IN (SELECT id FROM @cropIds)
AND DomainId = @DomainId

UNION ALL

SELECT DISTINCT PV.ActionSupport_Harvest.HarvestId
FROM PV.ActionSupport_Harvest
WHERE PV.ActionSupport_Harvest.HarvestId IN (SELECT id FROM @cropIds)
AND DomainId = @DomainId

UNION ALL

SELECT DISTINCT PV.Crop.CropId
FROM PV.Crop
INNER JOIN PV.FertiPlot
ON ((PV.Crop.CropId = PV.FertiPlot.CropId) 
OR (PV.Crop.CropId = PV.FertiPlot.PreviousCropId)
OR (PV.Crop.CropId = PV.FertiPlot.PenultimateCropId)
OR (PV.Crop.CropId = PV.FertiPlot.UndersownCropId))
WHERE PV.Crop.DomainId = @DomainId
AND PV.FertiPlot.DomainId = @DomainId
AND PV.Crop.CropId IN (SELECT id FROM @cropIds)

UNION ALL

SELECT DISTINCT PV.FertiCeilingCropGroup_Crop.CropId
FROM PV.FertiCeilingCropGroup_Crop
WHERE PV.FertiCeilingCropGroup_Crop.CropId IN (SELECT id FROM @cropIds)
AND DomainId = @DomainId

UNION ALL

SELECT DISTINCT PV.FertilizerDeliveryNote_Spreading.CropId
FROM PV.FertilizerDeliveryNote_Spreading
WHERE PV.FertilizerDeliveryNote_Spreading.CropId IN (SELECT id FROM @cropIds)
AND PV.FertilizerDeliveryNote_Spreading.DomainId = @DomainId

UNION ALL

SELECT DISTINCT PV.RestrictionActiveSubstanceGroup.CropId
FROM PV.RestrictionActiveSubstanceGroup
WHERE PV.RestrictionActiveSubstanceGroup.CropId IN (SELECT id FROM @cropIds)
AND PV.RestrictionActiveSubstanceGroup.DomainId = @DomainId

UNION ALL

SELECT DISTINCT PV.Specification_ExcludedCrop.CropId
FROM PV.Specification_ExcludedCrop
WHERE PV.Specification_ExcludedCrop.CropId IN (SELECT id FROM @cropIds)
AND PV.Specification_ExcludedCrop.DomainId = @DomainId;
";

		/// <summary>
		/// Removes the PER crop associations of the listed crops in the domain.
		/// </summary>
		private const string DeletePERCropAssociationsQuery =
@"DELETE 
FROM PV.PERCropAssociation 
WHERE PV.PERCropAssociation.CropId IN (SELECT Id FROM @CropIds) 
AND PV.PERCropAssociation.DomainId = @DomainId;";

		#endregion

		#region public properties

		/// <summary>
		/// Indique si on est en contexte de synchronisation
		/// </summary>
		public static bool IsSynchronizing
		{
			get
			{
				// False when there is no ambient ServiceContextPV. Otherwise true only for the
				// Synchronization caller kind.
				return ServiceContextPV.Current != null &&
					ServiceContextPV.Current.CallerKind == ServiceCallerKind.Synchronization;
			}
		}



		/// <summary>
		/// Fixed synchronization concept for crops. It always returns SyncConcept.Crop and takes no
		/// context into account.
		/// </summary>
		static public SyncConcept CropSyncConcept
		{
			get
			{
				return SyncConcept.Crop;
			}
		}


		/// <summary>
		/// Fixed synchronization concept for varieties; it always returns SyncConcept.Variety.
		/// </summary>
		static public SyncConcept VarietySyncConcept
		{
			get
			{
				return SyncConcept.Variety;
			}
		}


		/// <summary>
		/// Fixed synchronization concept for growth stages; it always returns
		/// SyncConcept.GrowthStage.
		/// </summary>
		static public SyncConcept GrowthStageSyncConcept
		{
			get
			{
				return SyncConcept.GrowthStage;
			}
		}

		/// <summary>
		/// Indique si on est en mise à jour référentielle 
		/// </summary>
		public static bool IsReferentialUpdate
		{
			get {

				// The null and empty checks short-circuit before EnumValueOf runs, so a missing
				// context or code yields false without any parse. Only the full-referential and
				// crop/variety scan task kinds count as a referential update.
				return SyncSqlQueryService.CurrentSyncContext != null &&
				 !string.IsNullOrEmpty(SyncSqlQueryService.CurrentSyncContext.SynchronizationCode) &&
				(   EnumHelperPV.EnumValueOf<TaskPVKind>(SyncSqlQueryService.CurrentSyncContext.SynchronizationCode) == TaskPVKind.UpdateFullReferentialFromLANLAVIK ||
					EnumHelperPV.EnumValueOf<TaskPVKind>(SyncSqlQueryService.CurrentSyncContext.SynchronizationCode) == TaskPVKind.UpdateScanReferentialCropVariety);

			}
		}
		#endregion

		#region AddCrops
		/// <summary>
		/// Ajout collectif de culture
		/// </summary>
		/// <param name="crops">culture à ajouter</param>
		/// <param name="cropFilter">filtre</param>
		/// <param name="connect">Connexion à utiliser</param>
		/// <returns>Un objet contenant les ID importés en clé, avec comme valeur les ID importés</returns>
		public BusinessResult<Dictionary<Guid, Guid>> AddCrops(CropCollection crops, CropFilter cropFilter, ConnectBase connect)
		{
			// Reassigned on every loop pass, so the returned value is the dictionary from the last
			// non-null crop processed. It stays null when the collection has no non-null crop.
			Dictionary<Guid, Guid> cropIds = null;
			// Distinct national crop ids, used after the session ends to refresh domain phyto
			// uses.
			List<Guid> nationalCropIds = new List<Guid>();
			BusinessResult<Dictionary<Guid, Guid>> businessResult = new BusinessResult<Dictionary<Guid, Guid>>();
			// Loads the rights once before the loop; they later decide, per crop, whether PER
			// associations are written.
			AspectDalService aspectDal = new AspectDalService();
			// on charge les droits
			FunctionManager rightsFor17_11 = PV.Common.Right.ComputeRightDalService.GetFunctions((Progiciel.Data.Connect)connect, new BusinessResult(), false);

			// One session covers every crop, so all inserts succeed or fail together. Commit
			// happens only through Complete further down, and the early return leaves without
			// calling it.
			using (DataAccessSession<SqlDataExceptionHandlerCrop> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerCrop>(connect, businessResult))
			{
				// Conversion factors keyed by unit id, for ferti usage. They are used both for the
				// insert parameters and for the export values of each crop.
				Dictionary<Guid, decimal> unitConversions = PV.Common.List.Unit.CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Ferti, dataAccessSession.Connection, businessResult);

				// Null entries in the collection are skipped silently.
				foreach (Common.List.Crop.Crop crop in crops.Where(item => item != null))
				{
					// An empty or missing FertiCropId is turned into null so the column receives a
					// null parameter.
					Guid? fertiCropId = !GuidHelper.IsNullOrEmpty(crop.CropDescription.FertiCropId) ? crop.CropDescription.FertiCropId : (Guid?)null;

					// The aspect must exist first because the crop insert stores
					// CropDescription.Aspect.Id. The first violation here stops all work and
					// returns without completing the session.
					businessResult.Merge(aspectDal.AddAspects(new AspectCollection { crop.CropDescription.Aspect }, dataAccessSession.Connection));
					if (businessResult.HasViolations())
					{
						return businessResult;
					}

					// The harvest is written before the crop row, under the same id as the crop.
					cropIds = AddOrUpdateHarvest(crop, cropFilter, (Progiciel.Data.Connect)dataAccessSession.Connection, businessResult);

					using (DataAccessCommand cmd = dataAccessSession.CreateSqlCommand(AddCropsQuery))
					{
						SetParametersForAddCrops(unitConversions, crop, fertiCropId, cmd);
						// Applies the Crop synchronization context to the command before it runs.
						SyncSqlQueryService.UseContextInQuery(SyncConcept.Crop, cmd);
						cmd.ExecuteNonQuery();


						// Growth stages are provisioned only when the crop carries none of its
						// own.
						if (crop.GrowthStages == null || crop.GrowthStages.Count == 0)
						{
							if (cropFilter.FilterInfoLevels != FilterInfoLevels.NoInfo) // pas de chargement quand que les Id pour des raisons de performance
							{


								// Looks first for internal stages of the crop's botanical species.
								// When at least one exists, nothing is copied.
								GrowthStageCollection growthStages = LoadGrowthStages(new GrowthStageFilter
																	{
																		BotanicalSpeciesId = crop.CropDescription.BotanicalSpecies.Id
																	,
																		DataKinds = DataKinds.Internal
																	,
																		FilterInfoLevels = cropFilter.FilterInfoLevels
																	}, (Progiciel.Data.Connect)dataAccessSession.Connection, businessResult);

								// si aucun stade interne, on va chercher les stades phénologiques distribués
								if (growthStages.Count == 0)
								{
									// Falls back to the global (distributed) stages of the same
									// species.
									growthStages = LoadGrowthStages(new GrowthStageFilter
													{
														BotanicalSpeciesId = crop.CropDescription.BotanicalSpecies.Id
													,
														DataKinds = DataKinds.Global
													,
														FilterInfoLevels = cropFilter.FilterInfoLevels
													}, (Progiciel.Data.Connect)dataAccessSession.Connection, businessResult);


									// Each global stage becomes a domain copy: for example, a
									// global stage with id G gets NationalId G and a fresh Id, so
									// the copy is new while still linked to its source.
									foreach (GrowthStage gs in growthStages)
									{

										gs.NationalId = gs.Id;
										gs.Id = Guid.NewGuid();
									}

									// Inserts the copied stages with the same info level as the
									// crop filter.
									AddGrowthStages(growthStages, new GrowthStageFilter
												{
													FilterInfoLevels = cropFilter.FilterInfoLevels
												}
												, businessResult);
								}

							}
						}


						// The dictionary indexer throws KeyNotFoundException when the yield or
						// residue unit has no ferti conversion factor.
						AddCropExport(crop, unitConversions[crop.CropDescription.YieldUnitId], unitConversions[crop.CropDescription.ResidueYieldUnitId], (Progiciel.Data.Connect)dataAccessSession.Connection);
					}

					// A List.Contains check keeps each national id once, even when several crops
					// share it.
					if (!nationalCropIds.Contains(crop.CropDescription.NationalId))
					{
						nationalCropIds.Add(crop.CropDescription.NationalId);
					}

					// si feature 17-11 non activée on, ne synchro pas les attibutions,
					if (!FunctionManagerServerHelper.IsRightTypeNone(rightsFor17_11, "275"))
					{
						// A separate result collects the association outcome, then merges into the
						// main result, so its violations also block the commit check below.
						BusinessResult busResult = new BusinessResult();
						AddOrUpdatePERCropAssociation(crop, dataAccessSession.Connection, busResult);
						businessResult.Merge(busResult);
					}
				}

				// Commits when the result holds no violation other than EntityRef.UsingError. A
				// null collection also prevents the commit.
				if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError) != null && businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
				{
					dataAccessSession.Complete();
				}
			}


			// Runs after the session has ended. It is skipped on any reported violation, when no
			// crop was added, and for the NoInfo and Internal info levels.
			if (!businessResult.HasViolations() && nationalCropIds.Count > 0 && cropFilter.FilterInfoLevels != FilterInfoLevels.NoInfo && cropFilter.FilterInfoLevels != FilterInfoLevels.Internal)
			{

				PhytoDalService phytoDalService = new PhytoDalService();
				// Refreshes the domain's phyto uses from global sources for the collected national
				// crop ids.
				businessResult.Merge(phytoDalService.UpdateDomainPhytoUses(nationalCropIds, new PhytoUseFilter
			   {
				   PhytoUseSource = PhytoUseSource.Global,
				   FilterInfoLevels = cropFilter.FilterInfoLevels
			   }));
			}

			// The value is set even when violations were reported, so callers must check the
			// result before using the ids.
			businessResult.Value = cropIds;
			return businessResult;
		}

		/// <summary>
		/// Ajout collectif de culture
		/// </summary>
		/// <param name="crops">culture à ajouter</param>
		/// <param name="cropFilter">filtre</param>
		/// <returns>Un objet contenant les ID importés en clé, avec comme valeur les ID importés</returns>
		public BusinessResult<Dictionary<Guid, Guid>> AddCrops(CropCollection crops, CropFilter cropFilter)
		{
			// Passes a null connection through to the main overload, which hands it on to the
			// session and the rights load.
			return AddCrops(crops, cropFilter, null);
		}

		/// <summary>
		/// Binds every placeholder of AddCropsQuery. crop.Id.Value throws when the crop has no id.
		/// Optional guids and ints go through the nullable helpers.
		/// </summary>
		private static void SetParametersForAddCrops(Dictionary<Guid, decimal> unitConversions, Common.List.Crop.Crop crop, Guid? fertiCropId, DataAccessCommand cmd)
		{
			cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", crop.Id.Value));
			cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@EDISowingPeriodCode", crop.CropDescription.SowingPeriodCode, false));
			cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@EDISpeciesQualifierCode", crop.CropDescription.SpeciesQualifierCode, false));
			cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
			cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ImageId", crop.CropDescription.ImageId));
			cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@UnitId", crop.CropDescription.YieldUnitId));
			cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@NationalCropId", crop.CropDescription.NationalId));
			cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsPerennial", (int)crop.CropDescription.IsPerennial));
			// The objective yield is stored in the reference unit by using the factor for
			// YieldUnitId, while @UnitId keeps the unit the user entered.
			cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ObjectiveYield", CommonUnitRuleDalService.ConvertToReferenceUnit(crop.CropDescription.YieldUnitId, crop.CropDescription.ObjectiveYield, unitConversions)));
			cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@EstimatedSowingDate", crop.CropDescription.EstimatedSowingDate));
			cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@EstimatedHarvestDate", crop.CropDescription.EstimatedHarvestDate));
			cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", (int)crop.CropDescription.IsVisible));
			cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FertiCropId", fertiCropId));
			cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PACCropId", crop.CropDescription.PACCropId));
			cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@AspectId", crop.CropDescription.Aspect.Id));
			cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", crop.CropDescription.Code, false));
			cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@CodeRN", crop.CropDescription.CodeRN, false));
			cmd.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@CropDestinationId", crop.CropDescription.CropDestinationId));
			cmd.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@ResiduesId", crop.CropDescription.ResiduesId));
			cmd.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@DestructionModeId", crop.CropDescription.DestructionModeId));
			cmd.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@RegrowthId", crop.CropDescription.RegrowthId));
			cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@MinistryCode", crop.CropDescription.MinistryCode, false));
			cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PACSpecificationId", crop.CropDescription.PACSpecificationId));
			// The residue yield is converted the same way with its own unit, which is stored
			// alongside it in @ResidueYieldUnitId.
			cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ResidueYield", CommonUnitRuleDalService.ConvertToReferenceUnit(crop.CropDescription.ResidueYieldUnitId, crop.CropDescription.ResidueYield, unitConversions)));
			cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ResidueYieldUnitId", crop.CropDescription.ResidueYieldUnitId));

			cmd.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsExportMethodWithCropResidue", crop.CropDescription.IsExportMethodWithCropResidue));
			cmd.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsExportedGrapeStalks", crop.CropDescription.IsExportedGrapeStalks));
            // SiexCode is null when the crop has no CuadernoInfo.
            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@SiexCode", crop.CuadernoInfo?.SiexCode, false));

		}

		/// <summary>
		/// Crée une HarvestKinds.Vegetable à partir d'une culture
		/// </summary>
		/// <param name="crop">la culture</param>
		/// <param name="botanicalSpecies">l'espèce botanique</param>
		/// <returns>une HarvestKinds.Vegetable</returns>
		public static Common.Harvest.Harvest CreateHarvestFromCrop(Common.List.Crop.Crop crop, Common.List.Crop.BotanicalSpecies botanicalSpecies)
		{
			// Builds a vegetable harvest whose Id is the crop's own id, which is what the queries
			// joining Crop.CropId to Harvest.Id rely on.
			Common.Harvest.Harvest vp = new Common.Harvest.Harvest();
			vp.Id = crop.Id.Value;
			vp.HarvestDescription.BotanicalSpeciesId = crop.CropDescription.BotanicalSpecies.Id;
			vp.HarvestDescription.IsCustom = 0;
			vp.HarvestDescription.ImageId = crop.CropDescription.ImageId;
			vp.HarvestDescription.HarvestKind = HarvestKinds.Vegetable;
			vp.HarvestDescription.Name = crop.CropDescription.Name;
			vp.HarvestDescription.UnitId = crop.CropDescription.YieldUnitId;
			// The new harvest is always visible and never custom, whatever the crop's own
			// visibility.
			vp.HarvestDescription.IsVisible = 1;

			//on associe la semence natif
			SetDefaultVegetalProduct(botanicalSpecies, vp);
			return vp;
		}

		/// <summary>
		/// Loads one botanical species by id through LoadListService and merges the load result
		/// into br.
		/// </summary>
		public static BotanicalSpecies GetBotanicalSpecies(int botanicalSpeciesId, FilterInfoLevels filterInfoLevels, Connect connect, BusinessResult br)
		{
			BotanicalSpeciesFilter filter = new BotanicalSpeciesFilter()
			{
				BotanicalSpeciesId = botanicalSpeciesId,
				FilterInfoLevels = filterInfoLevels                
			};
			
			LoadListService loadListService = new LoadListService();
			BusinessResult results;
			BotanicalSpecies botanicalSpecies = loadListService.LoadBotanicalSpeciesFromBotanicalSpeciesId(filter, connect, out results);
			br.Merge(results);
            // Returns null whenever br is not successful after the merge, including failures the
            // caller had already stored in br before this call.
            return (!br.IsSuccess) ? null : botanicalSpecies;
		}
		#endregion
	}
}
