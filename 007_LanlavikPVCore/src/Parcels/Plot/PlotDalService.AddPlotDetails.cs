/*
 * Bulk-inserts plot detail rows (PAC, PER, fertilization methods, Mileos data and rain
 * corrections, descriptions) and builds planted-grape map objects for cadastre-attached plots.
 * Each insert method fills a DataTable through a table helper, stamps every row with the current
 * domain id, and sends the table as a table-valued parameter to one INSERT ... SELECT. The command
 * runs inside a DataAccessSession, and Complete is called only when the business result reports
 * success. Some methods record into a BusinessResult supplied by the caller, while others create
 * and return their own. AddPlotMileos merges in the rain-correction result, which runs in a
 * separate session after its own session has been disposed.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Transactions;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config.Sheet;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;

    public partial class PlotDalService
    {
        /// <summary>
        /// Returns one PlantedGrapeMapObject for each cadastre-attached plot. The list is empty
        /// when no plot is cadastre-attached or when loading the sheet id or the business kind
        /// records violations in businessResult.
        /// </summary>
        private static List<PlantedGrapeMapObject> GetPlantedGrapeMapObjects(IEnumerable<PlotMapObject> plotMapObjects, Lanlavik.Progiciel.Data.Connect connect, Lanlavik.Data.BusinessResult businessResult)
        {
            List<PlantedGrapeMapObject> plantedGrapeMapObjects = new List<PlantedGrapeMapObject>();

            // Pour une cadastrale on part du principe que toutes les parcelles portent le même cépage. 
            if (!plotMapObjects.Any(item => item.Plot.PlotCrop.AttachmentKind == AttachmentKind.Cadastre)) return plantedGrapeMapObjects;

            // The sheet id and the business kind id are loaded once and shared by every object
            // built in the loop. The sheet lookup takes only the business result, not the
            // connection.
            var sheetId = SheetDalService.LoadSheetId(Lanlavik.PV.Common.Concept.PlanParcellaire, businessResult);
            if (businessResult.HasViolations()) return plantedGrapeMapObjects;

            var objectBusinessKindId = MapObjectDalService.GetObjectBusinessKindId(Lanlavik.PV.Common.Map.ObjectKind.Plot, Lanlavik.PV.Common.Map.SheetBusinessKindKind.CepageSurface, connect, businessResult);
            if (businessResult.HasViolations()) return plantedGrapeMapObjects;

            foreach (PlotMapObject plotMapObject in plotMapObjects)
            {
                var plot = plotMapObject.Plot;

                // Plots not attached to the cadastre produce no entry, so the result can be
                // shorter than the input. For example, three plots of which two are
                // cadastre-attached yield two entries.
                if (plot.PlotCrop.AttachmentKind != AttachmentKind.Cadastre) continue;

                var plantedGrapeMapObject = new PlantedGrapeMapObject();

                var plantedGrape = new PlantedGrape();
                // The defaults come from the plot and are set before any map link is assigned.
                PlantedGrapeRule.InitializeDefaultValues(plantedGrape, plot);

                // A plot without a map object still yields a PlantedGrape. In that case this
                // method sets neither MapObject nor MapObjectId nor ObjectBusinessKindId.
                if (plotMapObject.MapObject != null)
                {
                    // The clone gets a fresh Guid, the parcel-plan sheet and the planted-grape
                    // business kind. The plot's own map object is not modified by these
                    // assignments.
                    var otherMapObject = plotMapObject.MapObject.Clone();

                    otherMapObject.Id = Guid.NewGuid();
                    otherMapObject.SheetId = sheetId;
                    otherMapObject.ObjectBusinessKindId = objectBusinessKindId;

                    // Pointing the planted grape at the clone's new id ties the pair together
                    // before they are returned.
                    plantedGrape.MapObjectId = otherMapObject.Id;
                    plantedGrape.ObjectBusinessKindId = objectBusinessKindId;

                    plantedGrapeMapObject.MapObject = otherMapObject;
                }

                plantedGrapeMapObject.PlantedGrape = plantedGrape;

                plantedGrapeMapObjects.Add(plantedGrapeMapObject);
            }

            return plantedGrapeMapObjects;
        }

        /// <summary>
        /// Inserts one PV.PlotPAC row per plot from its PlotPAC. An empty sequence returns before
        /// any session or table is created. Errors are recorded in br, which the caller supplies.
        /// </summary>
        public static void AddPlotPACs(IEnumerable<Plot> plots, Lanlavik.Data.ConnectBase connect, Lanlavik.Data.BusinessResult br)
        {
            if (!plots.Any()) return;

            using DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, br);

            using DataTable dataTable = PlotPacDataTable.Create();
            // Every row in the table carries this domain id.
            var pvDomainId = SqlQueryService.GetCurrentDomainId();

            foreach (var plot in plots)
            {
                // Here the domain id comes before the plot id, which is the reverse of the PER and
                // Mileos helpers.
                PlotPacDataTable.Insert(dataTable, pvDomainId, plot.Id, plot.PlotPAC);
            }

            using DataAccessCommand command = session.CreateSqlCommand(
     @"
INSERT INTO PV.PlotPAC (
    PlotPACId, DomainId, PACCropId, PACNumber, PACSpecificationId, 
    InterplantingPACCrop1Id, InterplantingPACCrop2Id, InterplantingPACCrop3Id, AssociatedSpecificationPlotPACId, IsSeedDestination, 
    IsOrganicFarmingManaged, OrganicFarmingInvolveId, IsOrganicMarketManaged, 
    IsAnnualCropsManaged, Maec1, MAECTarget1, Maec2, MAECTarget2, Maec3, MAECTarget3, 
    AgroforestryId, SeedDestinationId, SIEBorderLength, IsGrassSystemMeasureTargetArea, PRVCommitment, PPConversion, PPPlowing, IAEKindId,
    IsUnderCoverAllYearCultivated, IsUnderCoverPartYearCultivated, IsCertifiedSeed, IsFarmerSeed, IsUnderForestCover, IsUkraineExemption,
    IsCropForDehydratation, PloughingPeriodId, InterplantingCoverId, SecondaryPACCropId, OrchardPlantingDateId, HempCultivationDestinationId,
    MandatoryReimplantation, IsDeclaredAsIAE, NonUseOfPhyto
    )
SELECT 
    PlotPACId, DomainId, PACCropId, PACNumber, PACSpecificationId, 
    InterplantingPACCrop1Id, InterplantingPACCrop2Id, InterplantingPACCrop3Id, AssociatedSpecificationPlotPACId, IsSeedDestination, 
    IsOrganicFarmingManaged, OrganicFarmingInvolveId, IsOrganicMarketManaged, 
    IsAnnualCropsManaged, Maec1, MAECTarget1, Maec2, MAECTarget2, Maec3, MAECTarget3, 
    AgroforestryId, SeedDestinationId, SIEBorderLength, IsGrassSystemMeasureTargetArea, PRVCommitment, PPConversion, PPPlowing, IAEKindId,
    IsUnderCoverAllYearCultivated, IsUnderCoverPartYearCultivated, IsCertifiedSeed, IsFarmerSeed, IsUnderForestCover, IsUkraineExemption,
    IsCropForDehydratation, PloughingPeriodId, InterplantingCoverId, SecondaryPACCropId, OrchardPlantingDateId, HempCultivationDestinationId,
    MandatoryReimplantation, IsDeclaredAsIAE, NonUseOfPhyto
FROM @plotpacs
");

            // The DataTable must match the server table type PV.PlotPACTableType, because the
            // SELECT reads these columns by name.
            command.Parameters.Add(SqlQueryService.CreateDataTableParameter("@plotpacs", "PV.PlotPACTableType", dataTable));
            // The table holds one row per plot, so a count of 1 means a single plot. Only in that
            // case does the exception handler receive that plot as its Items; for larger batches
            // Items is null.
            session.ExceptionHandler.Items = dataTable.Rows.Count == 1 ? plots.First().Yield().ToList() : null;

            // The sync context is attached to the command before it executes, so the insert runs
            // under SyncConcept.
            SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

            command.ExecuteNonQuery();

            // If br has failed, Complete is not called and the session is disposed uncompleted.
            if (br.IsSuccess)
            {
                session.Complete();
            }
        }

        /// <summary>Met à jour la date de rattachement des plots spécifiés</summary>
        /// <param name="ids">Collection des identifiants des plots</param>
        /// <param name="when">Date à affecter</param>
        public static void UpdateAttachementUtcDate(IEnumerable<Guid> ids, DateTime @when, Lanlavik.Data.ConnectBase connect, Lanlavik.Data.BusinessResult br)
        {
            // An empty id set returns without touching the database.
            if (!ids.Any()) return;


            // The UPDATE is limited to the current domain. Ids with no Specification_Plot row in
            // that domain change nothing. The helper receives SyncConcept, the connection and br
            // directly instead of opening a session here.
            SqlQueryService.ExecuteNonQuery(
                @"
UPDATE PV.Specification_Plot 
SET AttachementUTCDate = @date
WHERE
    PlotId IN (SELECT Id FROM @PlotIds)
    AND DomainId = @DomainId;",
                connect,
                br,
                SyncConcept,
                SqlQueryService.CreateIntParameter("@DomainId", SqlQueryService.GetCurrentDomainId()),
                SqlQueryService.CreateGuidTableParameter("@PlotIds", ids),
                SqlQueryService.CreateDateParameter("@date", @when)
                );
        }

        /// <summary>
        /// Item1 of each tuple is the plot id and Item2 is its PER data. An empty collection
        /// returns before a session is opened.
        /// </summary>
        public static void AddPlotPER(IReadOnlyCollection<Tuple<Guid, PlotPER>> plotsPer, Lanlavik.Data.ConnectBase connect, Lanlavik.Data.BusinessResult br)
        {
            //  Il s'agit d'un DataSet créé dans le client donc en cas d'erreur FK le client sait ce qu'il insère
            if (plotsPer.Count == 0)
                return;
            // The session is created only after the empty check, so an empty call leaves no trace
            // in br.
            using var session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, br);
            using var plotsPERTable = PlotPERDataTable.Create();
            var pvDomainId = SqlQueryService.GetCurrentDomainId();
            foreach (var plotPer in plotsPer)
            {
                // The table helper takes the plot id before the domain id.
                PlotPERDataTable.Insert(plotsPERTable, plotPer.Item1, pvDomainId, plotPer.Item2);
            }
            using (var command = session.CreateSqlCommand($@"
                            INSERT INTO PV.PlotPER 
                            (PlotPERId, DomainId, OFAGCropId, PreviousOrUndersownCropId, OFAGCropSowingKindId, PreviousOrUndersownCropSowingKindId, FruitTreeHighStalkNumber, IsolatedTreeNumber, ContractYear, IsProductionAreaOfBiodiversity, IsLandToBuild, NormCropId, StandardYield, N, P, CustomYield, ParcelNumber, IsNCalculated)
                            SELECT PlotPERId, DomainId, OFAGCropId, PreviousOrUndersownCropId, OFAGCropSowingKindId, PreviousOrUndersownCropSowingKindId, FruitTreeHighStalkNumber, IsolatedTreeNumber, ContractYear, IsProductionAreaOfBiodiversity, IsLandToBuild, NormCropId, StandardYield, N, P, CustomYield, ParcelNumber, IsNCalculated
                            FROM @plotsPER
                            "))
            {
                // The rows must match PV.PlotPERTableType, because the INSERT copies its columns,
                // including N, P and the yields, by name.
                command.Parameters.Add(SqlQueryService.CreateDataTableParameter("@plotsPER", "PV.PlotPERTableType", plotsPERTable));

                command.ExecuteNonQuery();
            }

            // Complete runs only if br is still successful after the insert.
            if (br.IsSuccess)
                session.Complete();
        }

        /// <summary>
        /// Unlike the PAC and PER inserts, this method has no empty check, so an empty sequence
        /// still opens a session and runs the INSERT with an empty table.
        /// </summary>
        public static void AddPlotFertiMethods(IEnumerable<Plot> plots, Lanlavik.Data.ConnectBase connect, Lanlavik.Data.BusinessResult businessResult)
        {
            //  Il s'agit d'un DataSet créé dans le client donc en cas d'erreur FK le client sait ce qu'il insère
            using var session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult);

            using var fertimethodplots = PlotFertiMethodTableType.Create();

            var pvDomainId = SqlQueryService.GetCurrentDomainId();

            foreach (var plot in plots)
            {
                // Only plots whose PVPlotKindId is 1 or 2 can contribute rows; every other kind is
                // skipped.
                if (plot.PlotCrop.PVPlotKindId == 1 || plot.PlotCrop.PVPlotKindId == 2)
                {
                    // A plot with no crop that still carries an N method code is traced and
                    // skipped entirely, so none of its elements is inserted. A plot with no crop
                    // and no N method code still goes on to the element loop.
                    if (plot.PlotCrop.CropId.IsNullOrEmpty())
                    {
                        if (plot.PlotDescription.PlotNResult?.MethodCode != null)
                        {
                            // The trace event is named "PlotDalService.AddPlotFertiMethods" and
                            // records the plot id, the PV call stack and the N method code.
                            var traceParameters = new TraceEventParameters();
                            traceParameters.SetProperty("PlotId", plot.Id.ToString());
                            traceParameters.SetProperty("CallStack", CommonRule.GetPVCallStack());
                            traceParameters.SetProperty("MethodN", plot.PlotDescription.PlotNResult?.MethodCode);
                            Trace.TrackEvent($"{nameof(PlotDalService)}.{nameof(AddPlotFertiMethods)}", traceParameters);
                            // The continue applies to the outer plot loop, so processing moves on
                            // to the next plot.
                            continue;
                        }
                    }

                    // The rule is asked for a result for each fertilizing element, and each
                    // non-null result adds one row. A single plot can therefore add several rows,
                    // one per element that has a result.
                    foreach (var elt in FertilizingHelper.GetAllFertiElements())
                    {
                        var plotResult = FertilizingRule.GetPlotResult(elt, plot);
                        // A null result means that element contributes nothing for this plot.
                        if (plotResult != null)
                        {
                            PlotFertiMethodTableType.Insert(fertimethodplots, pvDomainId, plot.Id, plotResult.FertiMethodId);
                        }
                    }
                }
            }

            using (var command = session.CreateSqlCommand(
                @"
INSERT INTO PV.Plot_FertiMethod 
(PlotId, FertiMethodId, DomainId)
SELECT PlotId, FertiMethodId, DomainId
FROM @fertimethodplots
"))
            {
                // The rows must match PV.PlotFertiMethodTableType, which supplies PlotId,
                // FertiMethodId and DomainId.
                command.Parameters.Add(SqlQueryService.CreateDataTableParameter("@fertimethodplots", "PV.PlotFertiMethodTableType", fertimethodplots));

                command.ExecuteNonQuery();
            }

            // If businessResult has failed, the session is left uncompleted.
            if (businessResult.IsSuccess)
            {
                session.Complete();
            }
        }

        /// <summary>
        /// Creates and returns its own BusinessResult. An empty input returns that fresh result
        /// without opening a session or inserting rain corrections.
        /// </summary>
        public static Lanlavik.Data.BusinessResult AddPlotMileos(IReadOnlyCollection<Tuple<Guid, PlotMileos>> plotsMileos, Lanlavik.Data.ConnectBase connect)
        {
            var businessResult = new Lanlavik.Data.BusinessResult();
            // Pas de Mileos à inserer
            if (plotsMileos.Count == 0)
                return businessResult;

            using (var session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                // The table is disposed when the session block ends.
                using var plotMileosTable = PlotMileosDataTable.Create();
                var pvDomainId = SqlQueryService.GetCurrentDomainId();
                // Remplissage de la DataTable avec les données des Mileos
                foreach (var plotMileos in plotsMileos)
                {
                    // Item1 is the plot id and Item2 is the Mileos data. Both are stored with the
                    // domain id.
                    PlotMileosDataTable.Insert(plotMileosTable, plotMileos.Item1, pvDomainId, plotMileos.Item2);
                }
                using (var sqlCommand = session.CreateSqlCommand(
                    @"
INSERT INTO PV.PlotMileos 
(
    PlotId,
    DomainId,
    Raising30PercentDate,
    ActiveGrowthDate,
    StabilizedGrowthDate,
    HaulmSenescenceDate,
    HaulmStrippingDate,
    WeatherStationConstructor,
    StationConstructorCode,
    MileosPlotId,
    ObservationDate,
    MileosTechnicianId
)
SELECT 
    PlotId,
    DomainId,
    Raising30PercentDate,
    ActiveGrowthDate,
    StabilizedGrowthDate,
    HaulmSenescenceDate,
    HaulmStrippingDate,
    WeatherStationConstructor,
    StationConstructorCode,
    MileosPlotId,
    ObservationDate,
    MileosTechnicianId
FROM @PlotsMileos;"))
                {
                    // The rows must match PV.PlotMileosTableType, including the growth-stage dates
                    // and the weather-station fields.
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDataTableParameter("@PlotsMileos", "PV.PlotMileosTableType", plotMileosTable));

                    sqlCommand.ExecuteNonQuery();
                }
                // This session is completed or left uncompleted before the rain corrections run in
                // a session of their own.
                if (businessResult.IsSuccess)
                    session.Complete();
            }

            // Gestion de l'insertion des corrections de pluie
            var corrections = plotsMileos.Where(item => item.Item2.RainCorrections.IsNotNullOrEmpty()).Select(item => Tuple.Create(item.Item1, item.Item2.RainCorrections)).ToList();
            // Only Mileos entries with a non-empty RainCorrections list are passed on, each paired
            // with its plot id. This call runs whatever the outcome of the Mileos insert, and its
            // result is merged into the returned one.
            businessResult.Merge(AddPlotMileosRainCorrections(corrections, connect));

            return businessResult;
        }

        /// <summary>
        /// Each tuple pairs a plot id with its whole list of corrections, and that list goes to the
        /// table helper in one call. An empty collection returns a fresh successful result.
        /// </summary>
        public static Lanlavik.Data.BusinessResult AddPlotMileosRainCorrections(IReadOnlyCollection<Tuple<Guid, List<PlotMileosRainCorrection>>> rainCorrections, Lanlavik.Data.ConnectBase connect)
        {
            var businessResult = new Lanlavik.Data.BusinessResult();
            // Pas de Mileos à inserer
            if (rainCorrections.Count == 0)
                return businessResult;

            using (var session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                using var plotMileosRainCorrectionTable = PlotMileosRainCorrectionDataTable.Create();
                // The domain id is read once and applied to every correction row.
                int pvDomainId = SqlQueryService.GetCurrentDomainId();

                // Remplissage de la DataTable avec les données des Mileos
                foreach (var correction in rainCorrections)
                    PlotMileosRainCorrectionDataTable.Insert(plotMileosRainCorrectionTable, correction.Item1, pvDomainId, correction.Item2);

                using (var sqlCommand = session.CreateSqlCommand(
                       @"
INSERT INTO PV.PlotMileosRainCorrection
(
    PlotId,
    DomainId,
    CorrectionDate,
    BeforeTreatment,
    AfterTreatment
)
SELECT 
    PlotId,
    DomainId,
    CorrectionDate,
    BeforeTreatment,
    AfterTreatment
FROM @PlotMileosRainCorrections;"))
                {
                    // The rows must match PV.PlotMileosRainCorrectionTableType, with the
                    // correction date and the before and after treatment values.
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDataTableParameter("@PlotMileosRainCorrections", "PV.PlotMileosRainCorrectionTableType", plotMileosRainCorrectionTable));

                    sqlCommand.ExecuteNonQuery();
                }
                // Complete is called only on success, within the session this method owns.
                if (businessResult.IsSuccess)
                    session.Complete();
            }

            return businessResult;
        }

        /// <summary>
        /// Inserts each plot's PlotDescription keyed by plot id. There is no empty check, so an
        /// empty sequence still runs the INSERT with no rows. Returns its own result.
        /// </summary>
        public static Lanlavik.Data.BusinessResult AddPlotDescriptions(IEnumerable<Plot> plots, Lanlavik.Data.ConnectBase connect)
        {
            var businessResult = new Lanlavik.Data.BusinessResult();
            using (var session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                using var plotDescriptionTable = PlotDescriptionDataTable.Create();
                int pvDomainId = SqlQueryService.GetCurrentDomainId();

                // Remplissage de la DataTable avec les descriptions des plots
                foreach (var plot in plots)
                    PlotDescriptionDataTable.Insert(plotDescriptionTable, plot.Id, pvDomainId, plot.PlotDescription);

                using (var sqlCommand = session.CreateSqlCommand(
                       @"
INSERT INTO PV.PlotDescription 
(
    PlotId,
    DomainId,
    XCoordinate,
    YCoordinate,
    FarmingPracticeId,
    OrganicAgricultureConductId
)
SELECT 
    PlotId,
    DomainId,
    XCoordinate,
    YCoordinate,
    FarmingPracticeId,
    OrganicAgricultureConductId
FROM @PlotsDescriptions;"))
                {
                    // The rows must match PV.PlotDescriptionTableType: the coordinates, the
                    // farming practice and the organic-agriculture conduct.
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDataTableParameter("@PlotsDescriptions", "PV.PlotDescriptionTableType", plotDescriptionTable));

                    sqlCommand.ExecuteNonQuery();
                }
                if (businessResult.IsSuccess)
                    session.Complete();
            }

            // Any violation recorded during the insert is returned to the caller through this
            // result.
            return businessResult;
        }
    }
}
