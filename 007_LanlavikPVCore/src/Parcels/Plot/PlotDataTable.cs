/*
 * Turns a Plot domain object into one row of an in-memory DataTable whose columns mirror plot
 * storage fields. Create builds the empty table with a fixed schema, and Insert fills one new row
 * by column name from the plot's description, crop, surfaces and manure deposit. Before a value is
 * stored, Insert converts surfaces and yields to reference units when the mode is RoPurDomainUnit,
 * caps surfaces, and maps empty ids and strings to null. Insert then adds the row and sends an
 * audit trace. A table passed to Insert must carry every column Create defines, because each
 * assignment looks its column up by name.
 */
using System;

using System.Data;
using System.Collections.Generic;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.DalTools;

using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.List.Crop;
using System.Globalization;
using Lanlavik.PV.Common;


namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Plot Data Table functions
    /// </summary>
    public static class PlotDataTable
    {
        /// <summary>
        /// Create plot table
        /// </summary>
        /// <returns>data table</returns>
        public static DataTable Create()
        {
            // The table is created before the try so that the catch can dispose it if a column
            // definition throws. On success, ownership passes to the caller, who is responsible
            // for disposing it.
            DataTable data = new DataTable();
            try
            {
                // An invariant locale makes the table's string comparisons, sorting and filtering
                // independent of the culture of the thread that runs this code.
                data.Locale = CultureInfo.InvariantCulture;
                // These column names are the keys Insert writes to. A name that Insert assigns but
                // that is missing here makes the row indexer throw. A column added here without a
                // matching assignment in Insert keeps the column's default value in every row.
                data.Columns.Add("Id", typeof(Guid));
                // Lookup kinds are stored as int and references to other records as Guid. A value
                // that DataRow cannot convert to the declared type makes the assignment in Insert
                // throw.
                data.Columns.Add("AdviceModeId", typeof(int));
                data.Columns.Add("YieldUnitId", typeof(Guid));
                data.Columns.Add("RealizedYieldUnitId", typeof(Guid));
                data.Columns.Add("ProductionKindId", typeof(int));

                data.Columns.Add("IrrigationKindId", typeof(int));
                data.Columns.Add("CityId", typeof(Guid));
                data.Columns.Add("PreviousPlotId", typeof(Guid));
                data.Columns.Add("ProtectionKindId", typeof(int));
                data.Columns.Add("SpecificAreaKindId", typeof(int));

                data.Columns.Add("SupportId", typeof(Guid));
                // The plot holds this as a bool, but the column is an int: Insert encodes true as
                // 1 and false as 2.
                data.Columns.Add("SensitiveAreaId", typeof(int));
                data.Columns.Add("SoilAnalysisId", typeof(Guid));
                data.Columns.Add("SoilKindId", typeof(Guid));
                data.Columns.Add("HarvestYearId", typeof(Guid));

                data.Columns.Add("ImageId", typeof(Guid));
                data.Columns.Add("FarmId", typeof(Guid));
                data.Columns.Add("IsletId", typeof(Guid));
                data.Columns.Add("CropId", typeof(Guid));
                data.Columns.Add("VarietyId", typeof(Guid));

                data.Columns.Add("CropDestinationId", typeof(int));
                data.Columns.Add("DomainId", typeof(int));
                data.Columns.Add("Code", typeof(string));
                data.Columns.Add("Name", typeof(string));
                data.Columns.Add("Surface", typeof(decimal));

                // These three surface columns are filled from entries 0, 1 and 2 of
                // PlotSPESpreadingSurfaces, in that order. Their IsSPE...Calcul flags below use
                // the same indexes.
                data.Columns.Add("SPEManureSurface", typeof(decimal));
                data.Columns.Add("SPELiquidManureSurface", typeof(decimal));
                data.Columns.Add("SPEOtherSurface", typeof(decimal));
                data.Columns.Add("EstimatedSowingDate", typeof(DateTime));
                data.Columns.Add("SowingDate", typeof(DateTime));

                // Lock and calculated flags are typed short, while IsPlowing, IsDrained and
                // similar flags further down are typed bool. A value written to one of these
                // columns must fit the declared type.
                data.Columns.Add("IsSowingDateLocked", typeof(short));
                data.Columns.Add("EstimatedHarvestDate", typeof(DateTime));
                data.Columns.Add("HarvestingDate", typeof(DateTime));
                data.Columns.Add("IsHarvestingDateLocked", typeof(short));
                data.Columns.Add("EstimatedDestructionDate", typeof(DateTime));

                data.Columns.Add("DestructionDate", typeof(DateTime));
                data.Columns.Add("ObjectiveYield", typeof(decimal));
                data.Columns.Add("Comment", typeof(string));
                data.Columns.Add("MapObjectId", typeof(Guid));
                data.Columns.Add("ExternalId", typeof(string));

                data.Columns.Add("ParentPlotId", typeof(Guid));
                data.Columns.Add("ParentPlotCode", typeof(string));
                data.Columns.Add("WaterPointName", typeof(string));
                data.Columns.Add("IsWaterPointIncluded", typeof(short));
                data.Columns.Add("WaterPointDistance", typeof(decimal));

                data.Columns.Add("OADFertilizingId", typeof(Guid));
                data.Columns.Add("IsSPEManureSurfaceCalcul", typeof(short));
                data.Columns.Add("IsSPELiquidManureSurfaceCalcul", typeof(short));
                data.Columns.Add("IsSPEOtherSurfaceCalcul", typeof(short));
                data.Columns.Add("TraceabilityCode", typeof(string));

                // Three modification stamps use different clocks. LastModificationDate gets
                // today's local date at midnight. LastModificationUTCDate gets the full UTC
                // instant. LastModificationMapObjectDate gets the local current time, but only
                // when the plot has a map object.
                data.Columns.Add("LastModificationDate", typeof(DateTime));
                data.Columns.Add("LastModificationMapObjectDate", typeof(DateTime));
                data.Columns.Add("IsPlowing", typeof(bool));
                data.Columns.Add("HoldingReference", typeof(string));
                data.Columns.Add("PlannedRotation", typeof(string));

                data.Columns.Add("NCropNeed", typeof(decimal));
                data.Columns.Add("NFarmLaborMineralisation", typeof(decimal));
                data.Columns.Add("NGreenFertilizer", typeof(decimal));
                data.Columns.Add("RealizedYield", typeof(decimal));
                data.Columns.Add("IsRealizedYieldLocked", typeof(short));

                data.Columns.Add("NIrrigation", typeof(decimal));
                data.Columns.Add("FertilizerDiaryComment", typeof(string));
                data.Columns.Add("PhytoDiaryComment", typeof(string));
                data.Columns.Add("BlockNumber", typeof(string));
                data.Columns.Add("BloomingDate", typeof(DateTime));

                data.Columns.Add("SoilConservation", typeof(string));
                data.Columns.Add("PhytoPreventiveMeasure", typeof(string));
                data.Columns.Add("MainPlotId", typeof(Guid));
                data.Columns.Add("DestructionModeId", typeof(int));
                data.Columns.Add("PVPlotKindId", typeof(int));

                data.Columns.Add("RegrowthId", typeof(int));
                data.Columns.Add("ResiduesId", typeof(int));
                // The six history yield columns take the YieldHistory entries one to six. All of
                // them are converted with the objective yield's unit.
                data.Columns.Add("YieldMinusOne", typeof(decimal));
                data.Columns.Add("YieldMinusTwo", typeof(decimal));
                data.Columns.Add("YieldMinusThree", typeof(decimal));

                data.Columns.Add("YieldMinusFour", typeof(decimal));
                data.Columns.Add("YieldMinusFive", typeof(decimal));
                data.Columns.Add("YieldMinusSix", typeof(decimal));
                data.Columns.Add("AttachmentKindId", typeof(int));
                data.Columns.Add("IsGrazedByDairyCows", typeof(bool));

                data.Columns.Add("NextCropId", typeof(Guid));
                data.Columns.Add("LastModificationUTCDate", typeof(DateTime));
                data.Columns.Add("RemainsAnalysisDate", typeof(DateTime));
                data.Columns.Add("CorrectedRemains", typeof(int));
                data.Columns.Add("SurfaceUnitId", typeof(Guid));

                // Insert fills both ZNT reduction columns by parsing the string value of an enum
                // into an int.
                data.Columns.Add("ZNTReductionResident", typeof(int));
                data.Columns.Add("ZNTReductionAqua", typeof(int));
                data.Columns.Add("IsDrained", typeof(bool));
                data.Columns.Add("ZNTComputedWithSnas", typeof(bool));
                data.Columns.Add("PlotsGroup", typeof(string));

                data.Columns.Add("ManureDepositDate", typeof(DateTime));
                data.Columns.Add("ManureRemovalDate", typeof(DateTime));
                data.Columns.Add("Effluent", typeof(string));
                data.Columns.Add("ResidueYield", typeof(decimal));
                data.Columns.Add("ResidueYieldUnitId", typeof(Guid));

                data.Columns.Add("IsExportedGrapeStalks", typeof(bool));
            }
            catch
            {
                // Disposing here stops a half-built table from leaking when a column definition
                // fails. The bare throw then rethrows the original exception with its stack trace
                // intact.
                data.Dispose();
                throw;
            }

            return data;
        }

        /// <summary>
        /// Insert plot in table
        /// </summary>
        /// <param name="tbl">data table</param>
        /// <param name="domainId">domain id</param>
        /// <param name="plot">plot</param>
        /// <param name="convMode">unit conversion mode</param>
        /// <param name="unitConversionValue">convert value</param>
        /// <param name="unitConversions">unit conversion list</param>
        public static void Insert(DataTable tbl, int domainId, Common.Parcels.Plot.Plot plot, UnitConversionMode convMode, decimal unitConversionValue, Dictionary<Guid, decimal> unitConversions)
        {
            // NewRow returns a detached row with this table's schema, and the row joins tbl only
            // at Rows.Add at the end. If any assignment in between throws, tbl is left unchanged.
            DataRow row = tbl.NewRow();
            row["Id"] = plot.Id;
            // Most optional plot values go through SqlQueryService.GetDataTableParameter before
            // they reach the row. A few ids, such as SupportId, HarvestYearId, ImageId, FarmId and
            // MainPlotId, are assigned straight from the plot.
            row["AdviceModeId"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<int>(plot.PlotDescription.AdviceModeId);
            row["YieldUnitId"] = SqlQueryService.GetDataTableParameter(plot.PlotCrop.YieldUnitId);
            row["RealizedYieldUnitId"] = SqlQueryService.GetDataTableParameter(plot.PlotCrop.RealizedYieldUnitId);
            row["ProductionKindId"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<int>(plot.PlotDescription.ProductionKindId);

            row["IrrigationKindId"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<int>(plot.PlotDescription.IrrigationKindId);
            // The plot holds the city id as a string, so GetCityId parses it first. A non-empty
            // string that is not a valid GUID throws at this point.
            row["CityId"] = SqlQueryService.GetDataTableParameter(GetCityId(plot));
            row["PreviousPlotId"] = SqlQueryService.GetDataTableParameter(plot.PlotDescription.PreviousPlotId);
            row["ProtectionKindId"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<int>(plot.PlotDescription.ProtectionKindId);
            row["SpecificAreaKindId"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<int>(plot.PlotDescription.SpecificAreaKindId);

            row["SupportId"] = plot.PlotDescription.SupportId;
            // For example, a plot in a sensitive area stores 1 and any other plot stores 2.
            // Neither case stores 0.
            row["SensitiveAreaId"] = plot.PlotDescription.IsSensitiveArea ? 1 : 2;
            row["SoilAnalysisId"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter(plot.PlotDescription.SoilAnalysisId);
            row["SoilKindId"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter(plot.PlotDescription.SoilKindId);
            row["HarvestYearId"] = plot.PlotDescription.HarvestYearId;

            row["ImageId"] = plot.PlotDescription.ImageId;
            row["FarmId"] = plot.PlotDescription.FarmId;
            row["IsletId"] = SqlQueryService.GetDataTableParameter(plot.PlotDescription.IsletId);
            row["CropId"] = SqlQueryService.GetDataTableParameter(plot.PlotCrop.CropId);
            row["VarietyId"] = SqlQueryService.GetDataTableParameter(plot.PlotCrop.VarietyId);

            row["CropDestinationId"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<int>(plot.PlotCrop.CropDestinationId);
            row["DomainId"] = domainId;
            // The Code column takes the plot's EDICode. Each string column in this method passes
            // null as the second argument to GetDataTableParameter.
            row["Code"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<string>(plot.PlotDescription.EDICode, null);
            row["Name"] = plot.PlotDescription.Name;
            // Surfaces are multiplied by unitConversionValue only in RoPurDomainUnit mode, then
            // capped. For example, 2.5 with a factor of 10000 gives 25000, and in any other mode
            // the value stays 2.5.
            row["Surface"] = ConvertAndCap(plot.PlotSurfaces.Surface, convMode, unitConversionValue);

            // The spreading-surface list must hold at least three entries, ordered as manure,
            // liquid manure and other. A shorter list makes this indexing throw before the row is
            // added.
            row["SPEManureSurface"] = ConvertAndCap(plot.PlotSurfaces.PlotSPESpreadingSurfaces[0].SpreadingSurface, convMode, unitConversionValue);
            row["SPELiquidManureSurface"] = ConvertAndCap(plot.PlotSurfaces.PlotSPESpreadingSurfaces[1].SpreadingSurface, convMode, unitConversionValue);
            row["SPEOtherSurface"] = ConvertAndCap(plot.PlotSurfaces.PlotSPESpreadingSurfaces[2].SpreadingSurface, convMode, unitConversionValue);

            SqlQueryService.IsSynchronizing();
            // Estimated and actual sowing, harvest and destruction dates are stored as the plot
            // holds them, with no time-zone or unit change.
            row["EstimatedSowingDate"] = SqlQueryService.GetDataTableParameter<DateTime>(plot.PlotCrop.EstimatedSowingDate);
            row["SowingDate"] = SqlQueryService.GetDataTableParameter<DateTime>(plot.PlotCrop.SowingDate);
            // The lock flags are written without going through GetDataTableParameter, so the
            // plot's value must already fit the short column.
            row["IsSowingDateLocked"] = plot.PlotCrop.IsSowingDateLocked;

            row["EstimatedHarvestDate"] = SqlQueryService.GetDataTableParameter<DateTime>(plot.PlotCrop.EstimatedHarvestingDate);
            row["HarvestingDate"] = SqlQueryService.GetDataTableParameter<DateTime>(plot.PlotCrop.HarvestingDate);
            row["IsHarvestingDateLocked"] = plot.PlotCrop.IsHarvestingDateLocked;

            row["EstimatedDestructionDate"] = SqlQueryService.GetDataTableParameter<DateTime>(plot.PlotCrop.EstimatedDestructionDate);
            row["DestructionDate"] = SqlQueryService.GetDataTableParameter<DateTime>(plot.PlotCrop.DestructionDate);

            // Yields are converted through the unitConversions dictionary, keyed by the yield's
            // own unit id. They are not converted with unitConversionValue, which only scales
            // surfaces.
            row["ObjectiveYield"] = SqlQueryService.GetDataTableParameter<decimal>(GetObjectiveYield(plot, convMode, unitConversions));
            row["Comment"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<string>(plot.PlotDescription.Comment, null);
            // A map object id equal to Guid.Empty becomes null here. The same check decides
            // whether LastModificationMapObjectDate gets a time.
            row["MapObjectId"] = SqlQueryService.GetDataTableParameter(GetMapObjectId(plot));
            row["ExternalId"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<string>(plot.PlotDescription.ExternalId, null);
            row["ParentPlotId"] = SqlQueryService.GetDataTableParameter(plot.PlotDescription.ParentPlotId);

            row["ParentPlotCode"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<string>(plot.PlotDescription.ParentPlotCode, null);
            row["WaterPointName"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<string>(plot.PlotDescription.WaterPointName, null);
            // An absent water-point flag stays null. A present one is cast to short by
            // GetIsWaterPointIncluded.
            row["IsWaterPointIncluded"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<short>(GetIsWaterPointIncluded(plot));
            row["WaterPointDistance"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<decimal>(plot.PlotDescription.WaterPointDistance);
            row["OADFertilizingId"] = SqlQueryService.GetDataTableParameter(plot.PlotDescription.OADFertilizingId);

            // Convert.ToInt16 turns each calculated flag into a short. For example, a bool true
            // becomes 1 and false becomes 0.
            row["IsSPEManureSurfaceCalcul"] = Convert.ToInt16(plot.PlotSurfaces.PlotSPESpreadingSurfaces[0].IsSurfaceCalculated);
            row["IsSPELiquidManureSurfaceCalcul"] = Convert.ToInt16(plot.PlotSurfaces.PlotSPESpreadingSurfaces[1].IsSurfaceCalculated);
            row["IsSPEOtherSurfaceCalcul"] = Convert.ToInt16(plot.PlotSurfaces.PlotSPESpreadingSurfaces[2].IsSurfaceCalculated);
            row["TraceabilityCode"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<string>(plot.PlotDescription.TraceabilityCode, null);
            // DateTime.Today drops the time of day, so every insert on the same local day stores
            // the same value.
            row["LastModificationDate"] = DateTime.Today;

            // This holds the local time of this insert when the plot has a map object, and null
            // otherwise.
            row["LastModificationMapObjectDate"] = SqlQueryService.GetDataTableParameter<DateTime>(GetLastModificationMapObjectDate(plot));
            //Always update the data of IsPlowing
            row["IsPlowing"] = PlotRule.IsPlowing(plot);
            // GetHoldingReference maps an empty reference to null, so an empty string and a
            // missing reference are passed on the same way.
            row["HoldingReference"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<string>(GetHoldingReference(plot), null);
            row["PlannedRotation"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<string>(plot.PlotDescription.PlannedRotation, null);
            row["NCropNeed"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<decimal>(plot.PlotDescription.NCropNeed);

            row["NFarmLaborMineralisation"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<decimal>(plot.PlotDescription.NFarmLaborMineralisation);
            row["NGreenFertilizer"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<decimal>(plot.PlotDescription.NGreenFertilizer);
            // The realized yield is converted with its own RealizedYieldUnitId, not with the
            // objective yield's unit.
            row["RealizedYield"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<decimal>(GetRealizedYield(plot, convMode, unitConversions));
            row["IsRealizedYieldLocked"] = plot.PlotCrop.IsRealizedYieldLocked;
            row["NIrrigation"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<decimal>(plot.PlotDescription.NIrrigation);

            row["FertilizerDiaryComment"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<string>(plot.PlotDescription.FertilizerDiaryComment, null);
            row["PhytoDiaryComment"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<string>(plot.PlotDescription.PhytoDiaryComment, null);
            row["BlockNumber"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<string>(plot.PlotDescription.BlockNumber, null);
            row["BloomingDate"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<DateTime>(plot.PlotDescription.BloomingDate);
            row["SoilConservation"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<string>(plot.PlotDescription.SoilConservation, null);

            row["PhytoPreventiveMeasure"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<string>(plot.PlotDescription.PhytoPreventiveMeasure, null);
            // MainPlotId, PVPlotKindId, AttachmentKind, IsGrazedByDairyCows and
            // IsExportedGrapeStalks are copied as the plot holds them. Their types must therefore
            // match the columns Create defines.
            row["MainPlotId"] = plot.PlotCrop.MainPlotId;
            row["DestructionModeId"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<int>(plot.PlotCrop.DestructionModeId);
            row["PVPlotKindId"] = plot.PlotCrop.PVPlotKindId;
            row["RegrowthId"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<int>(plot.PlotCrop.RegrowthId);

            row["ResiduesId"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<int>(plot.PlotCrop.ResiduesId);
            // Each history yield is null when YieldHistory is missing or the entry has no value.
            // Otherwise it is converted with YieldUnitId, the same unit used for the objective
            // yield.
            row["YieldMinusOne"] = SqlQueryService.GetDataTableParameter<decimal>(GetYieldMinusOne(plot, convMode, unitConversions));
            row["YieldMinusTwo"] = SqlQueryService.GetDataTableParameter<decimal>(GetYieldMinusTwo(plot, convMode, unitConversions));
            row["YieldMinusThree"] = SqlQueryService.GetDataTableParameter<decimal>(GetYieldMinusThree(plot, convMode, unitConversions));
            row["YieldMinusFour"] = SqlQueryService.GetDataTableParameter<decimal>(GetYieldMinusFour(plot, convMode, unitConversions));

            row["YieldMinusFive"] = SqlQueryService.GetDataTableParameter<decimal>(GetYieldMinusFive(plot, convMode, unitConversions));
            row["YieldMinusSix"] = SqlQueryService.GetDataTableParameter<decimal>(GetYieldMinusSix(plot, convMode, unitConversions));
            row["AttachmentKindId"] = plot.PlotCrop.AttachmentKind;
            row["IsGrazedByDairyCows"] = plot.PlotCrop.IsGrazedByDairyCows;
            row["NextCropId"] = SqlQueryService.GetDataTableParameter(plot.PlotCrop.NextCropId);

            // Unlike LastModificationDate, this keeps the full time and is taken in UTC, so two
            // inserts on the same day get different values.
            row["LastModificationUTCDate"] = DateTime.UtcNow;
            row["RemainsAnalysisDate"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<DateTime>(plot.PlotDescription.RemainsAnalysisDate);
            row["CorrectedRemains"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<int>(plot.PlotDescription.CorrectedRemains);
            row["SurfaceUnitId"] = SqlQueryService.GetDataTableParameter(plot.PlotSurfaces.SurfaceUnitId);
            // The enum's string value is parsed as an int with invariant culture. For example, a
            // string value of "5" becomes 5. A null string becomes 0, and a non-numeric string
            // throws FormatException.
            row["ZNTReductionResident"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<int>(Convert.ToInt32(EnumHelperPV.StringValueOf(plot.PlotSurfaces.ZntReductionResident), CultureInfo.InvariantCulture));

            row["ZNTReductionAqua"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<int>(Convert.ToInt32(EnumHelperPV.StringValueOf(plot.PlotSurfaces.ZntReductionAqua), CultureInfo.InvariantCulture));
            row["IsDrained"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<bool>(plot.PlotDescription.IsDrained);
            row["ZNTComputedWithSnas"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<bool>(plot.PlotSurfaces.ZNTComputedWithSnas);
            row["PlotsGroup"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<string>(plot.PlotDescription.PlotsGroup, null);
            // The null-conditional access means a plot with no ManureDeposit passes null for the
            // deposit date, removal date and effluent instead of throwing.
            row["ManureDepositDate"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<DateTime>(plot.ManureDeposit?.DepositDate);

            row["ManureRemovalDate"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<DateTime>(plot.ManureDeposit?.RemovalDate);
            row["Effluent"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<string>(plot.ManureDeposit?.Effluent, null);
            // The residue yield is converted with ResidueYieldUnitId, and that same unit id is
            // stored in the next column as the plot holds it.
            row["ResidueYield"] = PV.Common.DalTools.SqlQueryService.GetDataTableParameter<decimal>(GetResidueYield(plot, convMode, unitConversions));
            row["ResidueYieldUnitId"] = SqlQueryService.GetDataTableParameter(plot.PlotCrop.ResidueYieldUnitId);
            row["IsExportedGrapeStalks"] = plot.PlotCrop.IsExportedGrapeStalks;

            // Only here does the row become part of tbl. Create defines no primary key or unique
            // constraint, so inserting the same plot twice produces two rows.
            tbl.Rows.Add(row);

            // The audit trace runs after the row is added. If the trace throws, the row stays in
            // the table.
            PlotDalService.SendTraceForAuditPreviousIdEqualsPlotId(plot);
        }

        /// <summary>
        /// Convert surface if needed and cap it to the maximum storable value.
        /// </summary>
        /// <param name="surface">the value to convert</param>
        /// <param name="convMode">unit conversion mode</param>
        /// <param name="unitConversionValue">convert value</param>
        /// <returns>the converted value</returns>
        private static decimal ConvertAndCap(decimal surface, UnitConversionMode convMode, decimal unitConversionValue)
        {
            // Only RoPurDomainUnit scales the surface; in every other mode unitConversionValue is
            // ignored. For example, 3 with a factor of 0.01 gives 0.03.
            if (convMode == UnitConversionMode.RoPurDomainUnit)
            {
                surface *= unitConversionValue;
            }

            // The cap is eleven nines. For example, 150000000000 becomes 99999999999, while
            // smaller and negative values pass unchanged. The multiplication happens before the
            // cap, so a product beyond the decimal range throws OverflowException instead of being
            // capped.
            if (surface > 99999999999)
            {
                surface = 99999999999;
            }

            return surface;
        }

        /// <summary>
        /// Get the last modification mapobject date
        /// </summary>
        /// <param name="plot">plot</param>
        /// <returns>the last modification mapobject date</returns>
        private static DateTime? GetLastModificationMapObjectDate(Common.Parcels.Plot.Plot plot)
        {
            // The result stays null unless the plot has a map object.
            DateTime? result = null;
            if (plot.MapObjectId != Guid.Empty)
            {
                // DateTime.Now is local time, while Insert uses DateTime.UtcNow for the UTC
                // modification column.
                result = DateTime.Now;
            }
            return result;
        }

        /// <summary>
        /// Get data for water point included
        /// </summary>
        /// <param name="plot">plot</param>
        /// <returns>id</returns>
        private static short? GetIsWaterPointIncluded(Common.Parcels.Plot.Plot plot)
        {
            // A missing flag stays null rather than becoming 0, so "not set" remains distinct from
            // a stored value.
            short? result = null;
            if (plot.PlotDescription.IsWaterPointIncluded.HasValue)
            {
                // The value is cast explicitly to short to match the short column Create defines.
                result = (short)plot.PlotDescription.IsWaterPointIncluded.Value;
            }
            return result;
        }

        /// <summary>
        /// Get id of the city of the plot
        /// </summary>
        /// <param name="plot">plot</param>
        /// <returns>id</returns>
        private static Guid? GetCityId(Common.Parcels.Plot.Plot plot)
        {
            Guid? cityId = null;
            // Null and empty strings both give a null id. A string of only spaces passes this test
            // and then fails to parse.
            if (!string.IsNullOrEmpty(plot.PlotDescription.CityId))
            {
                // The Guid constructor throws FormatException when the string is not a recognised
                // GUID format, and the error surfaces through Insert.
                cityId = new Guid(plot.PlotDescription.CityId);
            }
            return cityId;
        }

        /// <summary>
        /// Get id of the MapObject of the plot
        /// </summary>
        /// <param name="plot">plot</param>
        /// <returns>id</returns>
        private static Guid? GetMapObjectId(Common.Parcels.Plot.Plot plot)
        {
            Guid? mapObjectId = null;
            // Guid.Empty is treated as "no map object", so only a real id is returned and stored.
            if (plot.MapObjectId != Guid.Empty)
            {
                mapObjectId = plot.MapObjectId;
            }
            return mapObjectId;
        }

        /// <summary>
        /// Get reference of the plot
        /// </summary>
        /// <param name="plot">plot</param>
        /// <returns>reference</returns>
        private static string GetHoldingReference(Common.Parcels.Plot.Plot plot)
        {
            string reference = null;

            // An empty reference is turned into null, so the stored value never distinguishes an
            // empty string from a missing reference.
            if (!String.IsNullOrEmpty(plot.PlotDescription.HoldingReference))
            {
                reference = plot.PlotDescription.HoldingReference;
            }

            return reference;
        }

        /// <summary>
        /// Get unit converted objective yield
        /// </summary>
        /// <param name="plot">plot</param>
        /// <param name="convMode">unit conversion mode</param>
        /// <param name="unitConversions">unit conversion list</param>
        /// <returns>unit converted objective yield</returns>
        private static decimal? GetObjectiveYield(Common.Parcels.Plot.Plot plot, UnitConversionMode convMode, Dictionary<Guid, decimal> unitConversions)
        {
            // The method starts from the raw value and returns it unchanged when there is no unit,
            // no value, or the mode is not RoPurDomainUnit.
            decimal? objectiveYield = plot.PlotCrop.ObjectiveYield;
            // The nullable unit id must be present before its .Value is read in the conversion
            // below.
            if (!Lanlavik.GuidHelper.IsNullOrEmpty(plot.PlotCrop.YieldUnitId))
            {
                if ((plot.PlotCrop.ObjectiveYield.HasValue) && (convMode == UnitConversionMode.RoPurDomainUnit))
                {
                    // The conversion looks up the factor for YieldUnitId in unitConversions. For
                    // example, with mode RoPurDomainUnit, a unit set and a value of 8, the
                    // converted value replaces 8; with any other mode, 8 is returned.
                    objectiveYield = CommonUnitRuleDalService.ConvertToReferenceUnit(plot.PlotCrop.YieldUnitId.Value, objectiveYield, unitConversions);
                }
            }
            return objectiveYield;
        }

        /// <summary>
        /// Get unit converted realized yield
        /// </summary>
        /// <param name="plot">plot</param>
        /// <param name="convMode">unit conversion mode</param>
        /// <param name="unitConversions">unit conversion list</param>
        /// <returns>unit converted realized yield</returns>
        private static decimal? GetRealizedYield(Common.Parcels.Plot.Plot plot, UnitConversionMode convMode, Dictionary<Guid, decimal> unitConversions)
        {
            // This follows the same steps as GetObjectiveYield but uses the realized yield and its
            // own unit id.
            decimal? realizedYield = plot.PlotCrop.RealizedYield;
            if (!Lanlavik.GuidHelper.IsNullOrEmpty(plot.PlotCrop.RealizedYieldUnitId))
            {
                if ((plot.PlotCrop.RealizedYield.HasValue) && (convMode == UnitConversionMode.RoPurDomainUnit))
                {
                    // Conversion happens only when the realized unit id is present, the value
                    // exists and the mode is RoPurDomainUnit.
                    realizedYield = CommonUnitRuleDalService.ConvertToReferenceUnit(plot.PlotCrop.RealizedYieldUnitId.Value, realizedYield, unitConversions);
                }
            }
            return realizedYield;
        }

        /// <summary>
        /// Get unit converted residue yield
        /// </summary>
        /// <param name="plot">plot</param>
        /// <param name="convMode">unit conversion mode</param>
        /// <param name="unitConversions">unit conversion list</param>
        /// <returns>unit converted residue yield</returns>
        private static decimal? GetResidueYield(Common.Parcels.Plot.Plot plot, UnitConversionMode convMode, Dictionary<Guid, decimal> unitConversions)
        {
            // This follows the same steps as GetObjectiveYield but uses the residue yield and
            // ResidueYieldUnitId.
            decimal? residueYield = plot.PlotCrop.ResidueYield;
            if (!Lanlavik.GuidHelper.IsNullOrEmpty(plot.PlotCrop.ResidueYieldUnitId))
            {
                if ((plot.PlotCrop.ResidueYield.HasValue) && (convMode == UnitConversionMode.RoPurDomainUnit))
                {
                    // Conversion happens only when the residue unit id is present, the value
                    // exists and the mode is RoPurDomainUnit.
                    residueYield = CommonUnitRuleDalService.ConvertToReferenceUnit(plot.PlotCrop.ResidueYieldUnitId.Value, residueYield, unitConversions);
                }
            }
            return residueYield;
        }

        /// <summary>
        /// Get unit converted yield minus one
        /// </summary>
        /// <param name="plot">plot</param>
        /// <param name="convMode">unit conversion mode</param>
        /// <param name="unitConversions">unit conversion list</param>
        /// <returns>unit converted yield minus one</returns>
        private static decimal? GetYieldMinusOne(Common.Parcels.Plot.Plot plot, UnitConversionMode convMode, Dictionary<Guid, decimal> unitConversions)
        {
            // The result starts as null and stays null when there is no history or no entry for
            // the previous year.
            decimal? yieldMinusOne = null;
            if (plot.PlotCrop.YieldHistory != null)
            {
                if (plot.PlotCrop.YieldHistory.YieldMinusOne.HasValue)
                {
                    // GetHistoryYield checks HasValue again itself and decides whether to convert,
                    // based on the mode and YieldUnitId.
                    yieldMinusOne = GetHistoryYield(plot.PlotCrop.YieldHistory.YieldMinusOne, plot, convMode, unitConversions);
                }
            }
            return yieldMinusOne;
        }

        /// <summary>
        /// Get unit converted yield minus two
        /// </summary>
        /// <param name="plot">plot</param>
        /// <param name="convMode">unit conversion mode</param>
        /// <param name="unitConversions">unit conversion list</param>
        /// <returns>unit converted yield minus two</returns>
        private static decimal? GetYieldMinusTwo(Common.Parcels.Plot.Plot plot, UnitConversionMode convMode, Dictionary<Guid, decimal> unitConversions)
        {
            // This follows the same null-or-convert pattern as GetYieldMinusOne, for the entry two
            // years back.
            decimal? yieldMinusTwo = null;
            if (plot.PlotCrop.YieldHistory != null)
            {
                if (plot.PlotCrop.YieldHistory.YieldMinusTwo.HasValue)
                {
                    yieldMinusTwo = GetHistoryYield(plot.PlotCrop.YieldHistory.YieldMinusTwo, plot, convMode, unitConversions);
                }
            }
            return yieldMinusTwo;
        }

        /// <summary>
        /// Get unit converted yield minus three
        /// </summary>
        /// <param name="plot">plot</param>
        /// <param name="convMode">unit conversion mode</param>
        /// <param name="unitConversions">unit conversion list</param>
        /// <returns>unit converted yield minus three</returns>
        private static decimal? GetYieldMinusThree(Common.Parcels.Plot.Plot plot, UnitConversionMode convMode, Dictionary<Guid, decimal> unitConversions)
        {
            // This follows the same null-or-convert pattern as GetYieldMinusOne, for the entry
            // three years back.
            decimal? yieldMinusThree = null;
            if (plot.PlotCrop.YieldHistory != null)
            {
                if (plot.PlotCrop.YieldHistory.YieldMinusThree.HasValue)
                {
                    yieldMinusThree = GetHistoryYield(plot.PlotCrop.YieldHistory.YieldMinusThree, plot, convMode, unitConversions);
                }
            }
            return yieldMinusThree;
        }

        /// <summary>
        /// Get unit converted yield minus four
        /// </summary>
        /// <param name="plot">plot</param>
        /// <param name="convMode">unit conversion mode</param>
        /// <param name="unitConversions">unit conversion list</param>
        /// <returns>unit converted yield minus four</returns>
        private static decimal? GetYieldMinusFour(Common.Parcels.Plot.Plot plot, UnitConversionMode convMode, Dictionary<Guid, decimal> unitConversions)
        {
            // This follows the same null-or-convert pattern as GetYieldMinusOne, for the entry
            // four years back.
            decimal? yieldMinusFour = null;
            if (plot.PlotCrop.YieldHistory != null)
            {
                if (plot.PlotCrop.YieldHistory.YieldMinusFour.HasValue)
                {
                    yieldMinusFour = GetHistoryYield(plot.PlotCrop.YieldHistory.YieldMinusFour, plot, convMode, unitConversions);
                }
            }
            return yieldMinusFour;
        }

        /// <summary>
        /// Get unit converted yield minus five
        /// </summary>
        /// <param name="plot">plot</param>
        /// <param name="convMode">unit conversion mode</param>
        /// <param name="unitConversions">unit conversion list</param>
        /// <returns>unit converted yield minus five</returns>
        private static decimal? GetYieldMinusFive(Common.Parcels.Plot.Plot plot, UnitConversionMode convMode, Dictionary<Guid, decimal> unitConversions)
        {
            // This follows the same null-or-convert pattern as GetYieldMinusOne, for the entry
            // five years back.
            decimal? yieldMinusFive = null;
            if (plot.PlotCrop.YieldHistory != null)
            {
                if (plot.PlotCrop.YieldHistory.YieldMinusFive.HasValue)
                {
                    yieldMinusFive = GetHistoryYield(plot.PlotCrop.YieldHistory.YieldMinusFive, plot, convMode, unitConversions);
                }
            }
            return yieldMinusFive;
        }

        /// <summary>
        /// Get unit converted yield minus six
        /// </summary>
        /// <param name="plot">plot</param>
        /// <param name="convMode">unit conversion mode</param>
        /// <param name="unitConversions">unit conversion list</param>
        /// <returns>unit converted yield minus six</returns>
        private static decimal? GetYieldMinusSix(Common.Parcels.Plot.Plot plot, UnitConversionMode convMode, Dictionary<Guid, decimal> unitConversions)
        {
            // This follows the same null-or-convert pattern as GetYieldMinusOne, for the entry six
            // years back.
            decimal? yieldMinusSix = null;
            if (plot.PlotCrop.YieldHistory != null)
            {
                if (plot.PlotCrop.YieldHistory.YieldMinusSix.HasValue)
                {
                    yieldMinusSix = GetHistoryYield(plot.PlotCrop.YieldHistory.YieldMinusSix, plot, convMode, unitConversions);
                }
            }
            return yieldMinusSix;
        }

        /// <summary>
        /// Get unit converted history yield
        /// </summary>
        /// <param name="historyYield">history yield (n-1,2,3,4,5,6)</param>
        /// <param name="plot">plot</param>
        /// <param name="convMode">unit conversion mode</param>
        /// <param name="unitConversions">unit conversion list</param>
        /// <returns>unit converted history yield</returns>
        private static decimal? GetHistoryYield(decimal? historyYield, Common.Parcels.Plot.Plot plot, UnitConversionMode convMode, Dictionary<Guid, decimal> unitConversions)
        {
            // The result starts as the raw history value and is returned unchanged unless all
            // three conditions below hold.
            decimal? h = historyYield;
            // Every history entry is converted with YieldUnitId, whichever year it belongs to. For
            // example, YieldMinusThree in RoPurDomainUnit mode with a unit set is converted, while
            // the same entry in another mode is returned as it is.
            if ((!Lanlavik.GuidHelper.IsNullOrEmpty(plot.PlotCrop.YieldUnitId)) && historyYield.HasValue && (convMode == UnitConversionMode.RoPurDomainUnit))
            {
                // The nullable unit id has been checked above, so reading its .Value here cannot
                // hit a missing value.
                h = CommonUnitRuleDalService.ConvertToReferenceUnit(plot.PlotCrop.YieldUnitId.Value, historyYield, unitConversions);
            }
            return h;
        }
    }
}
