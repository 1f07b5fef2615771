/*
 * Saves changes to an existing plot and the records that hang off it, with each query limited to
 * the current domain. Most helpers open their own data-access session on the given connection, run
 * one statement, and complete the session only when the business result reports success. Helpers
 * for a single row first try an UPDATE and, when it touches no row, fall back to the matching Add
 * method, so each call acts as an upsert. GetUpdatePlotQuery and SetUpdatePlotCommandParameters
 * work as a pair driven by the same PlotInfoLevels flags: the first chooses which column groups
 * the UPDATE sets, and the second adds the parameters those groups name. Set-valued data, such as
 * analysis links and rain corrections, is synchronised with MERGE statements.
 */
using IC.Core;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Diagnostics;
using Lanlavik.IC.Common.Linq;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using Microsoft.Data.SqlClient;
using static Lanlavik.PV.Common.DalTools.SqlQueryService;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Classe des services parcelles.
    /// </summary>
    public partial class PlotDalService
    {
        /// <summary>
        /// Stores, replaces or removes the leaf and irrigation-water analysis links of several
        /// plots in one MERGE. Each plot's PlotPtAnalysis must be set, because both ids are read
        /// from it.
        /// </summary>
        public static void UpdatePlotPtAnalyzes(IEnumerable<Common.Parcels.Plot.Plot> plots, ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(plots, nameof(plots));
            // The three id lists are paired through their N column, so all three are built from
            // the same plots sequence. NeedStore is 0 when both ids are null: an existing row is
            // then deleted and a missing row is not created. For example, a plot with only a leaf
            // analysis has its row inserted or updated with a null irrigation id, while a plot
            // with neither id loses its row.
            SqlQueryService.ExecuteNonQuery(@"
MERGE INTO PV.PlotPtAnalysis Dst
USING (
    SELECT
        @DomainId AS DomainId, PlotIds.Value1 AS PlotId, LeafAnalysisIds.Value1 AS LeafAnalysisId, IrrigationWaterAnalysisIds.Value1 AS IrrigationWaterAnalysisId,
        CASE WHEN (LeafAnalysisIds.Value1 IS NULL AND IrrigationWaterAnalysisIds.Value1 IS NULL) THEN 0 ELSE 1 END AS NeedStore
    FROM @PlotIds PlotIds
        INNER JOIN @LeafAnalysisIds LeafAnalysisIds ON PlotIds.N = LeafAnalysisIds.N
        INNER JOIN @IrrigationWaterAnalysisIds IrrigationWaterAnalysisIds ON PlotIds.N = IrrigationWaterAnalysisIds.N) Src
ON Dst.DomainId = Src.DomainId AND Dst.PlotId = Src.PlotId
WHEN NOT MATCHED AND Src.NeedStore = 1 THEN INSERT (PlotId, DomainId, LeafAnalysisId, IrrigationWaterAnalysisId) VALUES (Src.PlotId,Src.DomainId, Src.LeafAnalysisId, Src.IrrigationWaterAnalysisId) 
WHEN MATCHED AND Src.NeedStore = 1 THEN UPDATE SET LeafAnalysisId = Src.LeafAnalysisId, IrrigationWaterAnalysisId = Src.IrrigationWaterAnalysisId
WHEN MATCHED AND Src.NeedStore = 0 THEN DELETE;",
            connect,
            businessResult,
            SqlQueryService.CreateDomainIdParameter(),
            SqlQueryService.CreateNListParameter("@PlotIds", plots.Select(item => item.Id)),
            SqlQueryService.CreateNListParameter("@LeafAnalysisIds", plots.Select(item => item.PlotPtAnalysis.LeafAnalysisId)),
            SqlQueryService.CreateNListParameter("@IrrigationWaterAnalysisIds", plots.Select(item => item.PlotPtAnalysis.IrrigationWaterAnalysisId)));
        }

        #region Private Methods

        /// <summary>
        /// Clears the Persistence value of each supply linked to the support in the current domain
        /// whose plot fails at least one of three conditions: a plot kind of 1 or 2, a crop species
        /// of 330, and a link to OAD phyto kind 5. Returns a fresh result, separate from any
        /// caller's result.
        /// </summary>
        private static BusinessResult ResetActionPersistence(Guid supportId, Progiciel.Data.Connect connect)
        {
            BusinessResult businessResult = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                // The LEFT JOIN to the harvest keeps plots that have no crop. ISNULL turns their
                // missing species into 0, so they count as not matching 330 and their supplies are
                // cleared.
                const string query = @"
UPDATE ASS
SET ASS.Persistence = NULL
FROM PV.ActionSupport_Supply ASS
INNER JOIN PV.Plot P ON P.SupportId = ASS.SupportId AND P.DomainId = ASS.DomainId
LEFT JOIN PV.Harvest H ON H.Id = P.CropId AND H.DomainId = P.DomainId
WHERE
    ASS.DomainId = @DomainId AND
    ASS.SupportId = @SupportId AND ASS.Persistence IS NOT NULL AND
    (P.PVPlotKindId NOT IN (1, 2) OR ISNULL(H.BotanicalSpeciesId, 0) <> 330 OR NOT EXISTS(SELECT 1 FROM PV.OADPhytoKind_Plot WHERE OADPhytoKindId = 5 AND PlotId = P.Id AND DomainId = P.DomainId)) ;";

                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.SetParam("@DomainId", GetCurrentDomainId());
                    cmd.Parameters.Add(CreateGuidParameter("@SupportId", supportId));
                    cmd.ExecuteNonQuery();
                }

                // The session is completed only on success, so this session does not commit a
                // failed update.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Replaces the plot's fertilisation methods by deleting all existing ones and then adding
        /// those held on the plot. The delete has to run first, or it would also remove the rows
        /// just added. Both steps report into the caller's result.
        /// </summary>
        private static void UpdatePlotFertiMethods(Common.Parcels.Plot.Plot plot, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            DeletePlotFertiMethods(new HashSet<Guid> { plot.Id }, connect, businessResult);
            AddPlotFertiMethods(new List<Common.Parcels.Plot.Plot> { plot }, connect, businessResult);
        }

        /// <summary>
        /// Upserts the plot's PER record. It updates the row whose PlotPERId equals the plot id
        /// and, when no row matched, inserts the record through AddPlotPER.
        /// </summary>
        private static void UpdatePlotPER(Common.Parcels.Plot.Plot plot, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(plot, nameof(plot));

            // A null result is replaced by a local one so the session and AddPlotPER have
            // somewhere to report. Errors recorded there are not seen by the caller.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            DataAccessNonQueryResult result;
            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                const string query = @"  
UPDATE PV.PlotPER SET
    OFAGCropId = @OFAGCropId,
    PreviousOrUndersownCropId = @PreviousOrUndersownCropId,
    OFAGCropSowingKindId = @OFAGCropSowingKindId,
    PreviousOrUndersownCropSowingKindId = @PreviousOrUndersownCropSowingKindId,
    FruitTreeHighStalkNumber = @FruitTreeHighStalkNumber,
    IsolatedTreeNumber = @IsolatedTreeNumber,
    ContractYear = @ContractYear,
    IsLandToBuild = @IsLandToBuild,
    NormCropId = @NormCropId,
    StandardYield = @StandardYield,
    CustomYield = @CustomYield,
    N = @N,
    P = @P,
    ParcelNumber = @ParcelNumber,
    IsNCalculated = @IsNCalculated
WHERE PlotPERId = @PlotPERId
AND DomainId = @DomainId;";
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    //Conditions générales
                    cmd.SetParam("@DomainId", GetCurrentDomainId());
                    // The PER row is keyed by the plot's own id, not by a separate identifier.
                    cmd.SetParam("@PlotPERId", plot.Id);
                    //Propriétés PlotPER
                    cmd.SetParam("@OFAGCropId", plot.PlotPER.OFAGCropId);
                    cmd.SetParam("@PreviousOrUndersownCropId", plot.PlotPER.PreviousOrUndersownCropId);
                    cmd.SetParam("@OFAGCropSowingKindId", plot.PlotPER.OFAGCropSowingKindId);
                    cmd.SetParam("@PreviousOrUndersownCropSowingKindId", plot.PlotPER.PreviousOrUndersownCropSowingKindId);
                    cmd.SetParam("@FruitTreeHighStalkNumber", plot.PlotPER.FruitTreeHighStalkNumber);
                    cmd.SetParam("@IsolatedTreeNumber", plot.PlotPER.IsolatedTreeNumber);
                    cmd.SetParam("@ContractYear", plot.PlotPER.ContractYear);
                    cmd.SetParam("@IsLandToBuild", plot.PlotPER.IsLandToBuild);
                    cmd.SetParam("@NormCropId", plot.PlotPER.NormCropId);
                    cmd.SetParam("@StandardYield", plot.PlotPER.StandardYield);
                    cmd.SetParam("@CustomYield", plot.PlotPER.CustomYield);
                    cmd.SetParam("@N", plot.PlotPER.N);
                    cmd.SetParam("@P", plot.PlotPER.P);
                    cmd.SetParam("@ParcelNumber", plot.PlotPER.ParcelNumber);
                    cmd.SetParam("@IsNCalculated", plot.PlotPER.IsNCalculated);
                    //Exécution de la requête
                    result = cmd.ExecuteNonQuery();

                }

                //Commit de la transaction.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }


            // This check runs after the session is disposed, so the insert uses its own session. A
            // count of 0 means no PER row existed yet for this plot in the domain.
            if (result.CommandResult == 0)
            {
                AddPlotPER(Tuple.Create(plot.Id, plot.PlotPER).Yield().ToList(), connect, businessResult);
            }
        }

        /// <summary>
        /// Upserts the plot's description row. Returns a new result that also carries any errors
        /// from the insert fallback.
        /// </summary>
        private static BusinessResult UpdatePlotDescription(Common.Parcels.Plot.Plot plot, Progiciel.Data.Connect connect)
        {
            ParameterHelper.CheckNullParameter(plot, nameof(plot));

            BusinessResult businessResult = new BusinessResult();

            DataAccessNonQueryResult result;
            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                const string query = @"  
UPDATE PV.PlotDescription SET
    XCoordinate = @XCoordinate,
    YCoordinate = @YCoordinate,
    FarmingPracticeId = @FarmingPracticeId,
    OrganicAgricultureConductId = @OrganicAgricultureConductId
WHERE PlotId = @PlotId
AND DomainId = @DomainId;";
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    //Conditions générales
                    cmd.SetParam("@DomainId", GetCurrentDomainId());
                    cmd.SetParam("@PlotId", plot.Id);
                    //Propriétés PlotDescription
                    cmd.SetParam("@XCoordinate", plot.PlotDescription.Longitude);
                    cmd.SetParam("@YCoordinate", plot.PlotDescription.Latitude);
                    // The nullable ids are passed as int?, so an absent value is written as NULL.
                    cmd.SetParam("@FarmingPracticeId", plot.PlotDescription.FarmingPracticeId.HasValue ? (int?)plot.PlotDescription.FarmingPracticeId : null);
                    cmd.SetParam("@OrganicAgricultureConductId", plot.PlotDescription.OrganicAgricultureConductId.HasValue ? (int?)plot.PlotDescription.OrganicAgricultureConductId : null);
                    //Exécution de la requête
                    result = cmd.ExecuteNonQuery();

                }

                //Commit de la transaction.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            // No row updated means the description row does not exist yet, so it is created
            // through AddPlotDescriptions and that result is merged in.
            if (result.CommandResult == 0)
            {
                businessResult.Merge(AddPlotDescriptions(new List<Common.Parcels.Plot.Plot> { plot }, connect));
            }

            return businessResult;
        }

        /// <summary>
        /// Upserts the plot's Mileos record. When an existing row was updated, its rain corrections
        /// are then synchronised; when no row was updated, the record is handed to AddPlotMileos
        /// instead.
        /// </summary>
        private static BusinessResult MergePlotMileos(Common.Parcels.Plot.Plot plot, bool isSynchro, Progiciel.Data.Connect connect)
        {
            ParameterHelper.CheckNullParameter(plot, nameof(plot));

            BusinessResult businessResult = new BusinessResult();

            DataAccessNonQueryResult result;
            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                string query = @"  
UPDATE PV.PlotMileos SET
    Raising30PercentDate = @Raising30PercentDate,
    ActiveGrowthDate = @ActiveGrowthDate,
    StabilizedGrowthDate = @StabilizedGrowthDate,
    HaulmSenescenceDate = @HaulmSenescenceDate,
    HaulmStrippingDate = @HaulmStrippingDate,
    WeatherStationConstructor = @WeatherStationConstructor,
    StationConstructorCode = @StationConstructorCode,
    ObservationDate = @ObservationDate,
    MileosTechnicianId = @MileosTechnicianId";

                // MileosPlotId is set only during synchronisation, so other edits keep the stored
                // value. This condition must match the one that adds the @MileosPlotId parameter
                // below, or the statement refers to a parameter that was never added.
                if (isSynchro)
                {
                    query += @",
    MileosPlotId = @MileosPlotId";
                }

                query += @"
WHERE PlotId = @PlotId
AND DomainId = @DomainId;";

                using (var cmd = session.CreateSqlCommand(query))
                {
                    //Conditions générales
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@PlotId", plot.Id);
                    //Propriétés PlotMileos
                    cmd.SetParam("@Raising30PercentDate", plot.PlotMileos.Raising30PercentDate);
                    cmd.SetParam("@ActiveGrowthDate", plot.PlotMileos.ActiveGrowthDate);
                    cmd.SetParam("@StabilizedGrowthDate", plot.PlotMileos.StabilizedGrowthDate);
                    cmd.SetParam("@HaulmSenescenceDate", plot.PlotMileos.HaulmSenescenceDate);
                    cmd.SetParam("@HaulmStrippingDate", plot.PlotMileos.HaulmStrippingDate);
                    cmd.SetParam("@WeatherStationConstructor", plot.PlotMileos.WeatherStationConstructor);
                    cmd.SetParam("@StationConstructorCode", plot.PlotMileos.StationConstructorCode);
                    cmd.SetParam("@ObservationDate", plot.PlotMileos.ObservationDate);
                    cmd.SetParam("@MileosTechnicianId", plot.PlotMileos.MileosTechnicianId);

                    if (isSynchro)
                    {
                        cmd.SetParam("@MileosPlotId", plot.PlotMileos.MileosPlotId);
                    }

                    //Exécution de la requête
                    result = cmd.ExecuteNonQuery();
                }

                // Commit de la transaction.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            // Rain corrections are synchronised only on the update path; the insert path passes
            // the whole PlotMileos to AddPlotMileos.
            if (result.CommandResult == 0)
            {
                businessResult.Merge(
                    AddPlotMileos(
                        Tuple.Create(plot.Id, plot.PlotMileos).Yield().ToList(),
                        connect));
            }
            else
            {
                businessResult.Merge(UpdatePlotMileosRainCorrections(plot.Id, plot.PlotMileos, connect));
            }

            return businessResult;
        }

        /// <summary>
        /// Makes the stored rain corrections of one plot equal to plotMileos.RainCorrections. Rows
        /// are matched on correction date, plot and domain: new dates are inserted, existing dates
        /// get their before and after values overwritten, and dates absent from the list are
        /// deleted.
        /// </summary>
        private static BusinessResult UpdatePlotMileosRainCorrections(Guid plotId, PlotMileos plotMileos, Progiciel.Data.Connect connect)
        {
            BusinessResult businessResult = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                // HOLDLOCK keeps range locks for the whole MERGE, so a concurrent insert of the
                // same date cannot slip in between the match and the write. The NOT MATCHED BY
                // SOURCE branch is limited to @PlotId and @DomainId; without that filter, the
                // corrections of every other plot would be deleted, since none of them appear in
                // the source table. If the list yields no rows, all corrections of the plot are
                // removed.
                const string query = @"
MERGE INTO PV.PlotMileosRainCorrection WITH (HOLDLOCK) Dst
USING @PlotMileosRainCorrections Src
ON (
    Dst.CorrectionDate = Src.CorrectionDate
    AND Dst.PlotId = Src.PlotId
    AND Dst.DomainId = Src.DomainId
)
WHEN NOT MATCHED THEN 
    INSERT (DomainId, PlotId, CorrectionDate, BeforeTreatment, AfterTreatment) 
    VALUES (Src.DomainId, Src.PlotId, Src.CorrectionDate, Src.BeforeTreatment, Src.AfterTreatment) 
WHEN MATCHED THEN 
    UPDATE SET BeforeTreatment = Src.BeforeTreatment, AfterTreatment = Src.AfterTreatment
WHEN NOT MATCHED BY SOURCE AND Dst.DomainId = @DomainId AND Dst.PlotId = @PlotId THEN
    DELETE;";

                using (var plotMileosRainCorrectionTable = PlotMileosRainCorrectionDataTable.Create())
                {
                    int domainId = GetCurrentDomainId();
                    // Every row of the table-valued parameter carries this plot id and domain id,
                    // and the MERGE join relies on them.
                    PlotMileosRainCorrectionDataTable.Insert(plotMileosRainCorrectionTable, plotId, domainId, plotMileos.RainCorrections);

                    using (var cmd = session.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Add(CreateDataTableParameter("@PlotMileosRainCorrections", "PV.PlotMileosRainCorrectionTableType", plotMileosRainCorrectionTable));
                        cmd.Parameters.Add(CreateGuidParameter("@PlotId", plotId));
                        cmd.Parameters.Add(CreateDomainIdParameter());
                        cmd.ExecuteNonQuery();
                    }
                }

                //Commit de la transaction.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Builds the UPDATE statement for PV.Plot from the requested info levels. Each set flag
        /// adds one group of column assignments, and the groups are joined with commas; for
        /// example, Description together with CropInfo yields the description group followed by the
        /// crop group. SetUpdatePlotCommandParameters has to supply every parameter named here
        /// under the same flag.
        /// </summary>
        private static string GetUpdatePlotQuery(PlotInfoLevels plotInfoLevels, PVMapObject mapObject)
        {
            List<string> setCommand = new List<string>();
            if ((plotInfoLevels & PlotInfoLevels.Description) == PlotInfoLevels.Description)
            {
                setCommand.Add(@"
    Code = @Code,
    TraceabilityCode = @TraceabilityCode,
    ExternalId = @ExternalId,
    Name = @Name,
    HarvestYearId = @HarvestYearId,
    PreviousPlotId = @PreviousPlotId,
    SoilAnalysisId = @SoilAnalysisId,
    OADFertilizingId = @OADFertilizingId,
    SoilKindId = @SoilKindId,
    FarmId = @FarmId,
    IsletId = @IsletId,
    ImageId = @ImageId,
    Comment = @Comment,
    CityId = @CityId,
    MapObjectId = @MapObjectId,
    SensitiveAreaId = @SensitiveAreaId,
    ProtectionKindId = @ProtectionKindId,
    IrrigationKindId = @IrrigationKindId,
    AdviceModeId = @AdviceModeId,
    SpecificAreaKindId = @SpecificAreaKindId,
    WaterPointName = @WaterPointName,
    IsWaterPointIncluded = @IsWaterPointIncluded,
    WaterPointDistance = @WaterPointDistance,
    LastModificationDate = @LastModificationDate,
    IsPlowing = @IsPlowing,
    HoldingReference = @HoldingReference,
    PlannedRotation = @PlannedRotation,
    NCropNeed = @NCropNeed,
    NFarmLaborMineralisation = @NFarmLaborMineralisation,
    NGreenFertilizer = @NGreenFertilizer,
    ProductionKindId = @ProductionKindId,
    NIrrigation = @NIrrigation,
    SoilConservation = @SoilConservation,
    PhytoPreventiveMeasure = @PhytoPreventiveMeasure,
    FertilizerDiaryComment = @FertilizerDiaryComment,
    PhytoDiaryComment = @PhytoDiaryComment,
    BlockNumber = @BlockNumber,
    BloomingDate = @BloomingDate,
    MainPlotId = @MainPlotId,
    PVPlotKindId = @PVPlotKindId,
    RemainsAnalysisDate = @RemainsAnalysisDate,
    CorrectedRemains = @CorrectedRemains,
    ZNTReductionResident = @ZNTReductionResident,
    ZNTReductionAqua = @ZNTReductionAqua,
    IsDrained = @IsDrained,
    PlotsGroup = @PlotsGroup");
                // The map object modification date is written only when a map object is given, and
                // only as part of the Description group.
                if (mapObject != null)
                {
                    setCommand.Add(@"
    LastModificationMapObjectDate = @LastModificationMapObjectDate");
                }
            }
            if ((plotInfoLevels & PlotInfoLevels.Environment) == PlotInfoLevels.Environment)
            {
                setCommand.Add(@"
    Surface = @Surface,
    SurfaceUnitId = @SurfaceUnitId,
    SPEManureSurface = @SPEManureSurface,
    SPELiquidManureSurface = @SPELiquidManureSurface,
    SPEOtherSurface = @SPEOtherSurface,
    IsSPEManureSurfaceCalcul = @IsSPEManureSurfaceCalcul,
    IsSPELiquidManureSurfaceCalcul = @IsSPELiquidManureSurfaceCalcul,
    IsSPEOtherSurfaceCalcul = @IsSPEOtherSurfaceCalcul,
    ZNTComputedWithSnas = @ZNTComputedWithSnas,
    ManureDepositDate = @ManureDepositDate,
    ManureRemovalDate = @ManureRemovalDate,
    Effluent = @Effluent
");
            }
            if ((plotInfoLevels & PlotInfoLevels.CropInfo) == PlotInfoLevels.CropInfo)
            {
                setCommand.Add(@"
    CropId = @CropId,
    VarietyId = @VarietyId,
    CropDestinationId = @CropDestinationId,
    EstimatedSowingDate = @EstimatedSowingDate,
    SowingDate = @SowingDate,
    EstimatedHarvestDate = @EstimatedHarvestDate,
    HarvestingDate = @HarvestingDate,
    EstimatedDestructionDate = @EstimatedDestructionDate,
    DestructionDate = @DestructionDate,
    ObjectiveYield = @ObjectiveYield,
    YieldUnitId = @YieldUnitId,
    IsSowingDateLocked = @IsSowingDateLocked,
    IsHarvestingDateLocked = @IsHarvestingDateLocked,
    RealizedYield = @RealizedYield,
    RealizedYieldUnitId = @RealizedYieldUnitId,
    IsRealizedYieldLocked = @IsRealizedYieldLocked,
    DestructionModeId = @DestructionModeId,
    RegrowthId = @RegrowthId,
    ResiduesId = @ResiduesId,
    AttachmentKindId = @AttachmentKindId,
    IsGrazedByDairyCows = @IsGrazedByDairyCows,
    NextCropId = @NextCropId,
    ResidueYield = @ResidueYield,
    ResidueYieldUnitId = @ResidueYieldUnitId,
    IsExportedGrapeStalks = @IsExportedGrapeStalks");
            }
            if ((plotInfoLevels & PlotInfoLevels.CropYieldHistory) == PlotInfoLevels.CropYieldHistory)
            {
                setCommand.Add(@" 
    YieldMinusOne = @YieldMinusOne,
    YieldMinusTwo = @YieldMinusTwo,
    YieldMinusThree = @YieldMinusThree,
    YieldMinusFour = @YieldMinusFour,
    YieldMinusFive = @YieldMinusFive,
    YieldMinusSix = @YieldMinusSix");
            }

            string query = "UPDATE PV.Plot SET ";
            // With no flag set, DomainId is assigned to itself, which keeps the SET clause valid
            // while changing nothing.
            if (setCommand.Count != 0)
            {
                query += string.Join(", ", setCommand);
            }
            else
            {
                query += @"
    DomainId = @DomainId";
            }

            // The WHERE clause limits the update to a single plot id in the current domain.
            query += @"
WHERE DomainId = @DomainId 
AND Id = @PlotId;";

            return query;
        }

        /// <summary>
        /// Maj des cépages associés aux parcelles de vigne plantées
        /// </summary>
        private static void UpdatePlantedGrapes(
            IReadOnlyCollection<Common.Parcels.Plot.Plot> plots,
            Dictionary<Guid, PVMapObject> mapObjects,
            PlotChanges changes,
            Progiciel.Data.Connect connect,
            BusinessResult br)
        {
            // One updater holding the caller's connection, result and change tracker is reused for
            // all plots, so changes from every plot accumulate in the same PlotChanges.
            var wineYardPlotUtils = new PlantedGrapesUpdater
            {
                Connect = connect,
                Br = br,
                Changes = changes
            };

            foreach (var plot in plots)
            {
                // MAJ des cépages des parcelles de vignes
                if (plot.PlotCrop.AttachmentKind == AttachmentKind.Ped)
                {
                    // Only plots whose crop attachment kind is Ped reach this point. A plot whose
                    // map object is not in the dictionary gets a null map object, which is passed
                    // to Execute as it is.
                    mapObjects.TryGetValue(plot.MapObjectId, out var mapObject);
                    wineYardPlotUtils.Execute(plot, mapObject);
                }
            }
        }

        /// <summary>
        /// Invalidates stock for supplies used on the plot when the plot moves to another farm,
        /// passing both the old and the new farm id. The check runs only when the Description level
        /// is being written, because the farm id belongs to that group. oldPlot must hold the
        /// values stored before the update.
        /// </summary>
        private static void InvalidateStockAndCreditCost(Common.Parcels.Plot.Plot plot, PlotInfoLevels plotInfoLevels, Common.Parcels.Plot.Plot oldPlot, ConnectBase connect, BusinessResult businessResult)
        {
            var oldFarmId = oldPlot.PlotDescription.FarmId;

            if ((plotInfoLevels & PlotInfoLevels.Description) == PlotInfoLevels.Description && !oldFarmId.IsEqual(plot.PlotDescription.FarmId))
            {
                InvalidateStockForSuppliesUsedOnPlot(plot.PlotDescription.SupportId, plot.PlotDescription.HarvestYearId, oldFarmId, plot.PlotDescription.FarmId, connect, businessResult);
            }
        }

        /// <summary>
        /// Fills a reusable UPDATE command with the parameters that the query from
        /// GetUpdatePlotQuery needs for one plot.
        /// </summary>
        private void SetUpdatePlotCommandParameters(SqlCommand command, PlotFilter plotFilter, Common.Parcels.Plot.Plot plot, PVMapObject mapObject, PlotInfoLevels plotInfoLevels, ConnectBase connect, BusinessResult businessResult)
        {
            // The coefficient stays at 1 unless the filter is missing or asks for BeforeDATE
            // conversion, in which case it is read from PlotUnitConversionValue. Only the
            // environment parameters use it.
            decimal coefficient = 1;
            if (plotFilter == null || plotFilter.UnitConversionMode == Lanlavik.PV.Common.List.Unit.UnitConversionMode.BeforeDATE)
            {
                coefficient = PlotUnitConversionValue(connect as Progiciel.Data.Connect, businessResult);
            }

            // Clearing first lets the same command be filled again for each plot without duplicate
            // parameter names.
            command.Parameters.Clear();
            command.Parameters.Add(CreateDomainIdParameter());
            command.Parameters.Add(CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
            command.Parameters.Add(CreateGuidParameter("@PlotId", plot.Id));
            // MainPlotId and PVPlotKindId are assigned in the Description group of the query, but
            // these parameters are added whatever levels are requested.
            command.Parameters.Add(CreateGuidParameter("@MainPlotId", plot.PlotCrop.MainPlotId));
            command.Parameters.Add(CreateIntParameter("@PVPlotKindId", plot.PlotCrop.PVPlotKindId));

            // Each flag check mirrors the one in GetUpdatePlotQuery. The order of these calls does
            // not matter, because parameters are matched by name.
            if ((plotInfoLevels & PlotInfoLevels.Description) == PlotInfoLevels.Description)
            {
                SetUpdatePlotDescriptionCommandParameters(command, plot, mapObject);
            }

            if ((plotInfoLevels & PlotInfoLevels.CropInfo) == PlotInfoLevels.CropInfo)
            {
                SetUpdatePlotCropCommandParameters(command, plotFilter, plot);
            }

            if ((plotInfoLevels & PlotInfoLevels.Environment) == PlotInfoLevels.Environment)
            {
                SetUpdatePlotEnvironmentCommandParameters(command, plotFilter, plot, coefficient);
            }

            if ((plotInfoLevels & PlotInfoLevels.CropYieldHistory) == PlotInfoLevels.CropYieldHistory)
            {
                SetUpdatePlotYieldHistoryCommandParameters(command, plotFilter, plot);
            }
        }

        #endregion Private Methods
    }
}
