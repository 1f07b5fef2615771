/*
 * Inserts a batch of plots and their dependent records through one data-access session. Execute
 * takes plot and map-object pairs and, in ConvertToHa mode, loads surface unit conversion factors
 * once. It then runs a fixed sequence of steps: map objects, support rows, the plot rows
 * themselves, ZNT surfaces, cadastral plots and the remaining child records. Plots and every later
 * step return early once the shared BusinessResult reports a failure, so one failed step skips the
 * rest. Staging tables, commands and conversion data are kept in fields and reused across Execute
 * calls. The session is completed only in Dispose, and only if the result is still a success, so
 * callers must dispose the instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Action.Support;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public sealed class PlotDalAdder : IDisposable
    {
        /// <summary>
        /// Surface conversion factors keyed by unit id, loaded on the first ConvertToHa Execute and
        /// passed to every PlotDataTable.Insert call; it stays null if conversion is never
        /// requested.
        /// </summary>
        private Dictionary<Guid, decimal> _unitConversions;
        /// <summary>
        /// Conversion factor of the plot surface unit. It stays null until loaded, and also when no
        /// unit is found; GetValueOrDefault then yields 0.
        /// </summary>
        private decimal? _plotUnitConversionValue;
        private DataAccessSession<SqlDataExceptionHandlerPlot> _session;
        private DataAccessCommand _cmd;
        private DataTable _table;
        /// <summary>
        /// Built from Connect rather than from _session, unlike _cmd; it is created once and reused
        /// by every Supports call.
        /// </summary>
        private Microsoft.Data.SqlClient.SqlCommand _supportCmd;
        private DataTable _supportTbl;
        /// <summary>
        /// Writes cadastral plots, and BusinessResult is read from it, so it must exist for as long
        /// as any step runs.
        /// </summary>
        private PlotCadastralPlotAdder _plotCadastralPlotAdder;

        public Connect Connect
        {
            get
            {
                // The cast uses as, so this is null if the session's connection is not a Connect.
                return _session.Connection as Connect;
            }
        }

        public BusinessResult BusinessResult
        {
            get
            {
                // Every step checks and merges into this result, so one failure recorded anywhere
                // stops the steps that follow.
                return _plotCadastralPlotAdder.BusinessResult;
            }
        }

        public PlotDalAdder(Connect connect, BusinessResult br)
        {
            // The session must be assigned first, because the Connect property read on the next
            // line goes through _session.
            _session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, br);
            _plotCadastralPlotAdder = new PlotCadastralPlotAdder(Connect, br);
        }

        ~PlotDalAdder()
        {
            // On the finalizer path only the field references are cleared; the managed objects are
            // neither disposed nor completed.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the child writer, support objects, staging table and command before the
        /// session, then completes the session only if the shared result is still a success.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_plotCadastralPlotAdder != null)
                {
                    _plotCadastralPlotAdder.Dispose();
                }
                if (_supportCmd != null)
                {
                    _supportCmd.Dispose();
                }
                if (_supportTbl != null)
                {
                    _supportTbl.Dispose();
                }
                if (_table != null)
                {
                    _table.Dispose();
                }
                if (_cmd != null)
                {
                    _cmd.Dispose();
                }
                if (_session != null)
                {
                    // The cadastral adder was disposed above but is not yet set to null, so
                    // BusinessResult can still be read through it here.
                    if (BusinessResult.IsSuccess)
                    {
                        _session.Complete();
                    }
                    _session.Dispose();
                }
            }

            // Dispose specific resources
            _plotCadastralPlotAdder = null;
            _table = null;
            _cmd = null;
            _session = null;
        }

        /// <summary>
        /// plotsMapObjects is enumerated several times (Any and each Select), and plots is a lazy
        /// projection that every step re-runs, so the source must yield the same items on each
        /// pass.
        /// </summary>
        public void Execute(IEnumerable<PlotMapObject> plotsMapObjects, Guid sheetId, UnitConversionMode convMode)
        {
            // With an empty input nothing is written and no conversion data is loaded.
            if (!plotsMapObjects.Any())
            {
                return;
            }

            // Both loaders cache their result, so only the first ConvertToHa call queries the
            // database, unless a load found nothing.
            if (convMode == UnitConversionMode.ConvertToHa)
            {
                InitPlotUnitConversionValue();
                InitUnitConversion();
            }

            IEnumerable<Lanlavik.PV.Common.Parcels.Plot.Plot> plots = plotsMapObjects.Select(item => item.Plot);

            // The plot insert carries MapObjectId and SupportId columns, and these two steps write
            // those rows before Plots runs. Neither step checks BusinessResult first.
            MapObjects(plotsMapObjects.Select(item => item.MapObject), sheetId);
            Supports(plotsMapObjects.Select(item => item.Plot.PlotDescription.SupportId));
            // The plot rows are written before any child record, and every later step reads the
            // same plots and skips if this insert failed.
            Plots(plots, convMode);
            Znts(plots, convMode);
            CadastralPlots(plots, convMode);
            PlotPacs(plots);
            PlotSpecifications(plots);
            OADPhytos(plots);
            PlotPERs(plots);
            PlotsFertiFertiMethods(plots);
            PlotMileos(plots);
            CuadernoPlots(plots);
            PlotDescriptions(plots);
            TracabilityClose(plots);
            CropCycle(plots);
            TracabilityValidation(plots);
            PlotPtAnalysis(plots);
        }

        /// <summary>
        /// Rebuilds the staging table on each call with one row per support id, all tagged with the
        /// current domain and the Plot support kind. Duplicate ids produce duplicate rows.
        /// </summary>
        private void Supports(IEnumerable<Guid> supportIds)
        {
            if (_supportTbl == null)
            {
                _supportTbl = SupportDataTable.Create();
            }
            int currentDomainId = SqlQueryService.GetCurrentDomainId();

            _supportTbl.Rows.Clear();
            foreach (Guid supportId in supportIds)
            {
                SupportDataTable.Insert(_supportTbl, currentDomainId, supportId, SupportKinds.Plot);
            }
            // When there are no ids, the method returns before creating or running the command.
            if (_supportTbl.Rows.Count == 0)
            {
                return;
            }

            if (_supportCmd == null)
            {
                _supportCmd = Connect.CreateSqlCommand(@"
INSERT INTO PV.Support (Id, SupportKindId, DomainId)
SELECT Id, SupportKindId, DomainId
FROM @supports
");
            }
            // The command is reused across calls, so the previous table parameter must be removed
            // before a new one is added.
            _supportCmd.Parameters.Clear();
            _supportCmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@supports", "PV.SupportTableType", _supportTbl));
            _supportCmd.ExecuteNonQuery();
        }

        private void MapObjects(IEnumerable<PVMapObject> mapObjects, Guid sheetId)
        {
            // An empty sheet id skips map-object storage entirely; otherwise null map objects are
            // filtered out before the add.
            if (sheetId == Guid.Empty)
                return;

            MapObjectDalService.Add(sheetId, mapObjects.Where(item => item != null).ToList(), Connect, BusinessResult, MapObjectTables.Parcel, SyncConcept.PlotMapObject);
        }

        private void PlotPacs(IEnumerable<Lanlavik.PV.Common.Parcels.Plot.Plot> plots)
        {
            if (!BusinessResult.IsSuccess) return;
            // Only plots that carry a PAC are passed; the service records its errors in the shared
            // result.
            PlotDalService.AddPlotPACs(plots.Where(item => item.PlotPAC != null), Connect, BusinessResult);
        }

        private void PlotSpecifications(IEnumerable<Lanlavik.PV.Common.Parcels.Plot.Plot> plots)
        {
            if (!BusinessResult.IsSuccess) return;
            PlotDalService.SaveSpecifications(plots, Lanlavik.PV.Common.DalOperations.Merge, Connect, BusinessResult);
        }

        private void OADPhytos(IEnumerable<Lanlavik.PV.Common.Parcels.Plot.Plot> plots)
        {
            if (!BusinessResult.IsSuccess) return;
            OADPhytoDalService.Add(plots.Where(item => item.PlotDescription.OADPhytoKindIds != null), Connect, BusinessResult);
        }

        private void CadastralPlots(IEnumerable<Lanlavik.PV.Common.Parcels.Plot.Plot> plots, UnitConversionMode convMode)
        {
            if (!BusinessResult.IsSuccess) return;

            // Each plot with cadastral plots is queued one by one, and Flush runs once after the
            // loop, even when no plot qualified.
            foreach (Lanlavik.PV.Common.Parcels.Plot.Plot item in plots.Where(item => item.PlotCadastralPlots != null))
            {
                _plotCadastralPlotAdder.Insert(item.PlotCadastralPlots, item, convMode);
            }
            _plotCadastralPlotAdder.Flush();
        }

        private void PlotPERs(IEnumerable<Lanlavik.PV.Common.Parcels.Plot.Plot> plots)
        {
            if (!BusinessResult.IsSuccess) return;
            // The service gets plot id and PER pairs, so it never needs the full plot.
            PlotDalService.AddPlotPER(plots.Where(item => item.PlotPER != null).Select(item => Tuple.Create(item.Id, item.PlotPER)).ToList(), Connect, BusinessResult);
        }

        private void PlotsFertiFertiMethods(IEnumerable<Lanlavik.PV.Common.Parcels.Plot.Plot> plots)
        {
            if (!BusinessResult.IsSuccess) return;
            PlotDalService.AddPlotFertiMethods(plots, Connect, BusinessResult);
        }

        private void PlotMileos(IEnumerable<Lanlavik.PV.Common.Parcels.Plot.Plot> plots)
        {
            if (!BusinessResult.IsSuccess) return;
            // Unlike most steps, the service returns its own result, which is merged into the
            // shared one.
            BusinessResult.Merge(PlotDalService.AddPlotMileos(plots.Where(item => item.PlotMileos != null).Select(item => Tuple.Create(item.Id, item.PlotMileos)).ToList(), Connect));
        }

        private void CuadernoPlots(IEnumerable<Lanlavik.PV.Common.Parcels.Plot.Plot> plots)
        {
            if (!BusinessResult.IsSuccess) return;
            CuadernoPlotDal.Merge(plots, Connect, BusinessResult);
        }

        private void PlotDescriptions(IEnumerable<Lanlavik.PV.Common.Parcels.Plot.Plot> plots)
        {
            if (!BusinessResult.IsSuccess) return;
            // The descriptions service also returns a result, which is merged like the Mileo one.
            BusinessResult.Merge(PlotDalService.AddPlotDescriptions(plots, Connect));
        }

        private void TracabilityClose(IEnumerable<Lanlavik.PV.Common.Parcels.Plot.Plot> plots)
        {
            if (!BusinessResult.IsSuccess) return;
            // Only closed tracability records are kept. The same list is passed as both arguments.
            List<Tuple<Guid, TracabilityClose>> items = plots.Where(item => item.TracabilityClose != null).Where(item => item.TracabilityClose.IsClosed).Select(item => Tuple.Create(item.Id, item.TracabilityClose)).ToList();
            PlotDalService.SaveTracabilityClosed(items, items, Connect, BusinessResult);
        }

        private void CropCycle(IEnumerable<Lanlavik.PV.Common.Parcels.Plot.Plot> plots)
        {
            if (!BusinessResult.IsSuccess) return;
            // Only plots with a crop cycle are sent, as id and cycle pairs.
            PlotDalService.SaveCropCycle(plots.Where(item => item.CropCycle != null).Select(item => Tuple.Create(item.Id, item.CropCycle)).ToList(), Connect, BusinessResult);
        }

        private void PlotPtAnalysis(IEnumerable<Lanlavik.PV.Common.Parcels.Plot.Plot> plots)
        {
            if (!BusinessResult.IsSuccess) return;
            // Plots without a Pt analysis are filtered out before the update.
            PlotDalService.UpdatePlotPtAnalyzes(plots.Where(item => item.PlotPtAnalysis != null), Connect, BusinessResult);
        }

        private void TracabilityValidation(IEnumerable<Lanlavik.PV.Common.Parcels.Plot.Plot> plots)
        {
            if (!BusinessResult.IsSuccess) return;
            // Only validations marked valid are saved; invalid or missing ones are dropped.
            PlotDalService.SaveTracabilityValidation(plots.Where(item => item.TracabilityValidation != null).Where(item => item.TracabilityValidation.IsValid).Select(item => Tuple.Create(item.Id, item.TracabilityValidation)).ToList(), Connect, BusinessResult);
        }

        private void Plots(IEnumerable<Lanlavik.PV.Common.Parcels.Plot.Plot> plots, UnitConversionMode convMode)
        {
            if (!BusinessResult.IsSuccess) return;
            int currentDomainId = SqlQueryService.GetCurrentDomainId();

            if (_table == null)
            {
                _table = PlotDataTable.Create();
            }
            else
            {
                // A reused table is cleared so rows from an earlier Execute are not inserted
                // again.
                _table.Clear();
            }
            foreach (Lanlavik.PV.Common.Parcels.Plot.Plot plot in plots)
            {
                // Outside ConvertToHa the factor passed is 0 (the default of the null value) and
                // _unitConversions may be null; PlotDataTable.Insert receives the mode to tell the
                // cases apart.
                PlotDataTable.Insert(_table, currentDomainId, plot, convMode, _plotUnitConversionValue.GetValueOrDefault(), _unitConversions);
            }
            DataAccessCommand cmd = GetCommand();
            cmd.Parameters.Clear();
            // Supplies the sync context value for PlotIUD on each run, matching the context query
            // added once in GetCommand.
            SyncSqlQueryService.AddContextParameter(SyncConcept.PlotIUD, cmd);
            cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@plots", "PV.PlotTableType", _table));
            // The session's exception handler gets the plot list before the insert runs, so any
            // SQL error is handled with the batch available.
            _session.ExceptionHandler.Items = plots.ToList();
            cmd.ExecuteNonQuery();
            // The rows are emptied after the insert so the table does not hold plot data between
            // calls.
            _table.Rows.Clear();
        }

        private void Znts(IEnumerable<Lanlavik.PV.Common.Parcels.Plot.Plot> plots, UnitConversionMode convMode)
        {
            if (!BusinessResult.IsSuccess) return;

            // The factor is 1 when no conversion is asked for. In ConvertToHa mode it is the
            // loaded plot factor, or 0 if none was found.
            decimal unitConv = (convMode == UnitConversionMode.ConvertToHa) ? _plotUnitConversionValue.GetValueOrDefault() : 1;
            PlotDalService.UpdateZnts(
                plots.Where(item => item.PlotSurfaces.PlotZNTSpreadingSurfaces.Any(znt => (znt.SpreadingSurface != item.PlotSurfaces.Surface) || znt.IsCalculated))
                .Select(item => Tuple.Create<Guid, bool, IList<PlotZNTSpreadingSurface>>(item.Id, item.PlotSurfaces.ZNTComputedWithSnas, item.PlotSurfaces.PlotZNTSpreadingSurfaces)).ToList(),
                unitConv, Connect, BusinessResult
                );
        }
        #region shared methods

        /// <summary>
        /// Loads once per instance. If no conversion unit exists, the value stays null, so the next
        /// ConvertToHa call tries again.
        /// </summary>
        private void InitPlotUnitConversionValue()
        {
            if (_plotUnitConversionValue != null) return;

            BusinessResult br = null;
            Unit unit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.Conversion, Connect, out br);
            // The loader's own result is merged so a failed load stops the following steps.
            BusinessResult.Merge(br);
            if (unit != null)
            {
                _plotUnitConversionValue = UnitHelperService.GetConvertionValue(unit.Id, Connect, BusinessResult);
            }
        }

        private void InitUnitConversion()
        {
            // Cached after the first load; a null result is fetched again on the next ConvertToHa
            // call.
            if (_unitConversions == null)
            {
                _unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Surface, Connect, BusinessResult);
            }
        }

        /// <summary>
        /// Creates the insert command once on the session and reuses it. The INSERT and SELECT
        /// column lists match by position, so a column added to one must be added to the other at
        /// the same place and be present in PV.PlotTableType.
        /// </summary>
        private DataAccessCommand GetCommand()
        {
            if (_cmd == null)
            {
                _cmd = _session.CreateSqlCommand(@"
INSERT INTO PV.Plot (
    Id, AdviceModeId, YieldUnitId, RealizedYieldUnitId, ProductionKindId,
    IrrigationKindId, CityId, PreviousPlotId, ProtectionKindId, SpecificAreaKindId,
    SupportId, SensitiveAreaId, SoilAnalysisId, SoilKindId, HarvestYearId,
    ImageId, FarmId, IsletId, CropId,
    VarietyId, CropDestinationId, DomainId, Code, Name,
    Surface, SPEManureSurface, SPELiquidManureSurface, SPEOtherSurface, EstimatedSowingDate,
    SowingDate, IsSowingDateLocked, EstimatedHarvestDate, HarvestingDate, IsHarvestingDateLocked,
    EstimatedDestructionDate, DestructionDate, ObjectiveYield, Comment, MapObjectId,
    ExternalId, ParentPlotId, ParentPlotCode, WaterPointName, IsWaterPointIncluded,
    WaterPointDistance, OADFertilizingId, IsSPEManureSurfaceCalcul, IsSPELiquidManureSurfaceCalcul, IsSPEOtherSurfaceCalcul,
    TraceabilityCode, LastModificationDate, LastModificationMapObjectDate, IsPlowing, HoldingReference,
    PlannedRotation, NCropNeed, NFarmLaborMineralisation, NGreenFertilizer, RealizedYield,
    IsRealizedYieldLocked, NIrrigation, FertilizerDiaryComment, PhytoDiaryComment, BlockNumber,
    BloomingDate, SoilConservation, PhytoPreventiveMeasure, MainPlotId, DestructionModeId, PVPlotKindId, RegrowthId, ResiduesId,
    YieldMinusOne, YieldMinusTwo, YieldMinusThree, YieldMinusFour, YieldMinusFive, YieldMinusSix, AttachmentKindId, IsGrazedByDairyCows, NextCropId, LastModificationUTCDate,
    RemainsAnalysisDate, CorrectedRemains, SurfaceUnitId, ZNTReductionResident, ZNTReductionAqua, 
    IsDrained, ZNTComputedWithSnas, PlotsGroup, ManureDepositDate, ManureRemovalDate, Effluent, ResidueYield, ResidueYieldUnitId, IsExportedGrapeStalks)
SELECT
    Id, AdviceModeId, YieldUnitId, RealizedYieldUnitId, ProductionKindId,
    IrrigationKindId, CityId, PreviousPlotId, ProtectionKindId, SpecificAreaKindId,
    SupportId, SensitiveAreaId, SoilAnalysisId, SoilKindId, HarvestYearId,
    ImageId, FarmId, IsletId, CropId,
    VarietyId, CropDestinationId, DomainId, Code, Name,
    Surface, SPEManureSurface, SPELiquidManureSurface, SPEOtherSurface, EstimatedSowingDate,
    SowingDate, IsSowingDateLocked, EstimatedHarvestDate, HarvestingDate, IsHarvestingDateLocked,
    EstimatedDestructionDate, DestructionDate, ObjectiveYield, Comment, MapObjectId,
    ExternalId, ParentPlotId, ParentPlotCode, WaterPointName, IsWaterPointIncluded,
    WaterPointDistance, OADFertilizingId, IsSPEManureSurfaceCalcul, IsSPELiquidManureSurfaceCalcul, IsSPEOtherSurfaceCalcul,
    TraceabilityCode, LastModificationDate, LastModificationMapObjectDate, IsPlowing, HoldingReference,
    PlannedRotation, NCropNeed, NFarmLaborMineralisation, NGreenFertilizer, RealizedYield,
    IsRealizedYieldLocked, NIrrigation, FertilizerDiaryComment, PhytoDiaryComment, BlockNumber,
    BloomingDate, SoilConservation, PhytoPreventiveMeasure, MainPlotId, DestructionModeId, PVPlotKindId, RegrowthId, ResiduesId,
    YieldMinusOne, YieldMinusTwo, YieldMinusThree, YieldMinusFour, YieldMinusFive, YieldMinusSix, AttachmentKindId, IsGrazedByDairyCows, NextCropId, LastModificationUTCDate,
    RemainsAnalysisDate, CorrectedRemains, SurfaceUnitId, ZNTReductionResident, ZNTReductionAqua, 
    IsDrained, ZNTComputedWithSnas, PlotsGroup, ManureDepositDate, ManureRemovalDate, Effluent, ResidueYield, ResidueYieldUnitId, IsExportedGrapeStalks
FROM @plots
");
                // The context query is attached only when the command is first created; each run
                // then supplies its parameter in Plots.
                SyncSqlQueryService.AddContextQuery(_cmd);
            }
            return _cmd;
        }
        #endregion
    }
}
