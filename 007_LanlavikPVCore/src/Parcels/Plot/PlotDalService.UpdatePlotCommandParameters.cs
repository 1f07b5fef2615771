/*
 * Fills the parameter collections of plot update SqlCommands from a plot object, in three groups:
 * description fields, crop fields, and surface and manure fields. None of the methods executes the
 * command; each only appends named parameters, so the SQL text a caller runs must use the same
 * names. The description builder also calls an audit check that records a trace event when a plot
 * names itself as its previous plot, unless a synchronization is running. The crop and surface
 * builders convert yields and surfaces to reference units when no filter is given or the filter
 * asks for BlobUnitConversion. Otherwise they write the stored values as they are.
 */
using System;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common;
using Lanlavik;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Map;
using System.Globalization;
using Lanlavik.PV.Common.Farm;
using System.Runtime.InteropServices;
using System.Runtime;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class PlotDalService
    {
        /// <summary>
        /// Sets the update plot description command parameters.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="plot">The plot.</param>
        /// <param name="mapObject">The map object.</param>
        private static void SetUpdatePlotDescriptionCommandParameters(SqlCommand command, Common.Parcels.Plot.Plot plot, PVMapObject mapObject)
        {
            // Every value comes from plot.PlotDescription, so a null description throws here
            // before the audit check at the end is reached.
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", plot.PlotDescription.EDICode, true));
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@TraceabilityCode", plot.PlotDescription.TraceabilityCode, true));
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@ExternalId", plot.PlotDescription.ExternalId, true));
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", plot.PlotDescription.Name, false));
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", plot.PlotDescription.HarvestYearId));
            // The map object id is read from the plot itself; the mapObject argument is only
            // checked for null further down.
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapObjectId", plot.MapObjectId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PreviousPlotId", plot.PlotDescription.PreviousPlotId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@SoilAnalysisId", plot.PlotDescription.SoilAnalysisId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@OADFertilizingId", plot.PlotDescription.OADFertilizingId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@SoilKindId", plot.PlotDescription.SoilKindId));
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", plot.PlotDescription.FarmId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@IsletId", plot.PlotDescription.IsletId));
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ImageId", plot.PlotDescription.ImageId));
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@Comment", plot.PlotDescription.Comment, true));
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@FertilizerDiaryComment", plot.PlotDescription.FertilizerDiaryComment, true));
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@PhytoDiaryComment", plot.PlotDescription.PhytoDiaryComment, true));
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@BlockNumber", plot.PlotDescription.BlockNumber, true));
            // The flag becomes a code rather than a bit: true is sent as 1 and false as 2, so a
            // non-sensitive plot is stored as 2, not 0 or null.
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@SensitiveAreaId", Convert.ToInt32(plot.PlotDescription.IsSensitiveArea ? 1 : 2)));
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@ProtectionKindId", plot.PlotDescription.ProtectionKindId));
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@IrrigationKindId", plot.PlotDescription.IrrigationKindId));
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@AdviceModeId", plot.PlotDescription.AdviceModeId));
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@SpecificAreaKindId", plot.PlotDescription.SpecificAreaKindId));
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@WaterPointName", plot.PlotDescription.WaterPointName, true));

            // A null IsWaterPointIncluded is written as a null parameter. Any other value goes
            // through its enum string value, which is parsed as an integer with the invariant
            // culture so the result does not depend on the server's locale.
            if (plot.PlotDescription.IsWaterPointIncluded != null)
            {
                command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@IsWaterPointIncluded", Convert.ToInt32(EnumHelperPV.StringValueOf(plot.PlotDescription.IsWaterPointIncluded), CultureInfo.InvariantCulture)));
            }
            else
            {
                command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@IsWaterPointIncluded", null));
            }

            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@WaterPointDistance", plot.PlotDescription.WaterPointDistance));
            // CityId is held as a string. Null or empty becomes a null GUID, and any other text is
            // parsed by the Guid constructor, which throws a FormatException if the text is not in
            // a GUID format.
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@CityId", string.IsNullOrEmpty(plot.PlotDescription.CityId) ? (Guid?)null : new Guid(plot.PlotDescription.CityId)));
            // The plowing flag is not read from a stored field; PlotRule.IsPlowing works it out
            // from the whole plot each time the parameters are built.
            command.Parameters.Add(SqlQueryService.CreateShortWithBoolParameter("@IsPlowing", PlotRule.IsPlowing(plot)));
            // DateTime.Now gives the local time of the machine running this code, not UTC.
            command.Parameters.Add(SqlQueryService.CreateDateParameter("@LastModificationDate", DateTime.Now));

            // The map object date parameter is added only when a map object is supplied, so the
            // SQL used with a null mapObject must not refer to @LastModificationMapObjectDate, or
            // the command fails for lack of that parameter.
            if (mapObject != null)
            {
                command.Parameters.Add(SqlQueryService.CreateDateParameter("@LastModificationMapObjectDate", DateTime.Now));
            }

            command.Parameters.Add(SqlQueryService.CreateStringParameter("@HoldingReference", plot.PlotDescription.HoldingReference, true));
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@ProductionKindId", plot.PlotDescription.ProductionKindId));
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@PlannedRotation", plot.PlotDescription.PlannedRotation, true));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@NCropNeed", plot.PlotDescription.NCropNeed));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@NFarmLaborMineralisation", plot.PlotDescription.NFarmLaborMineralisation));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@NGreenFertilizer", plot.PlotDescription.NGreenFertilizer));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@NIrrigation", plot.PlotDescription.NIrrigation));
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@SoilConservation", plot.PlotDescription.SoilConservation, true));
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@PhytoPreventiveMeasure", plot.PlotDescription.PhytoPreventiveMeasure, true));
            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@BloomingDate", plot.PlotDescription.BloomingDate));
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@CorrectedRemains", plot.PlotDescription.CorrectedRemains));
            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@RemainsAnalysisDate", plot.PlotDescription.RemainsAnalysisDate));
            // Both ZNT reduction values come from PlotSurfaces rather than PlotDescription, and
            // each is turned into an integer through its enum string value, parsed with the
            // invariant culture.
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@ZNTReductionAqua", Convert.ToInt32(EnumHelperPV.StringValueOf(plot.PlotSurfaces.ZntReductionAqua), CultureInfo.InvariantCulture)));
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@ZNTReductionResident", Convert.ToInt32(EnumHelperPV.StringValueOf(plot.PlotSurfaces.ZntReductionResident), CultureInfo.InvariantCulture)));
            command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsDrained", plot.PlotDescription.IsDrained));
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@PlotsGroup", plot.PlotDescription.PlotsGroup, true));

            // Runs after all parameters are in place and leaves the command unchanged; it can only
            // emit a diagnostic trace event.
            SendTraceForAuditPreviousIdEqualsPlotId(plot);
        }

        /// <summary>
        /// Records a "PreviousPlotIdEqualsPlotIdError" trace event when a plot's PreviousPlotId
        /// equals its own Id, sending the plot id and the call stack from CommonRule. It returns
        /// without tracing while a synchronization is running, when the description or the previous
        /// id is null, or when the two ids differ. Being public, it can be called on plots whose
        /// description is null, so it guards against that case itself.
        /// </summary>
        public static void SendTraceForAuditPreviousIdEqualsPlotId(Common.Parcels.Plot.Plot plot)
        {
            if (SqlQueryService.IsSynchronizing())
            {
                return;
            }

            if(plot.PlotDescription == null)
            {
                return;
            }

            if(plot.PlotDescription.PreviousPlotId == null)
            {
                return;
            }

            // Only the self-reference case goes on to be traced. For example, a plot whose
            // previous id points to a different plot returns here.
            if (!GuidHelper.IsEqual(plot.Id, plot.PlotDescription.PreviousPlotId.Value))
            {
                return;
            }

            TraceEventParameters traceEventParameters = new TraceEventParameters();
            traceEventParameters.SetProperty("PlotId", plot.Id.ToString());
            traceEventParameters.SetProperty("PVCallStack", CommonRule.GetPVCallStack());
            Lanlavik.Diagnostics.Trace.TrackEvent("PreviousPlotIdEqualsPlotIdError", traceEventParameters);
        }

        /// <summary>
        /// Sets the update plot crop command parameters.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="plotFilter">The plot filter.</param>
        /// <param name="plot">The plot.</param>
        private void SetUpdatePlotCropCommandParameters(SqlCommand command, PlotFilter plotFilter, Common.Parcels.Plot.Plot plot)
        {
            SqlQueryService.IsSynchronizing();

            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@CropId", plot.PlotCrop.CropId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NextCropId", plot.PlotCrop.NextCropId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@VarietyId", plot.PlotCrop.VarietyId));
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@CropDestinationId", plot.PlotCrop.CropDestinationId));
            command.Parameters.Add(SqlQueryService.CreateDateParameter("@EstimatedSowingDate", plot.PlotCrop.EstimatedSowingDate));
            command.Parameters.Add(SqlQueryService.CreateDateParameter("@SowingDate", plot.PlotCrop.SowingDate));
            command.Parameters.Add(SqlQueryService.CreateDateParameter("@EstimatedHarvestDate", plot.PlotCrop.EstimatedHarvestingDate));
            command.Parameters.Add(SqlQueryService.CreateDateParameter("@HarvestingDate", plot.PlotCrop.HarvestingDate));
            command.Parameters.Add(SqlQueryService.CreateDateParameter("@EstimatedDestructionDate", plot.PlotCrop.EstimatedDestructionDate));
            command.Parameters.Add(SqlQueryService.CreateDateParameter("@DestructionDate", plot.PlotCrop.DestructionDate));
            // A null or empty unit id is sent as null, so an empty GUID is never stored as a yield
            // unit.
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@YieldUnitId", GuidHelper.IsNullOrEmpty(plot.PlotCrop.YieldUnitId) ? null : plot.PlotCrop.YieldUnitId));
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSowingDateLocked", (int)plot.PlotCrop.IsSowingDateLocked));
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsHarvestingDateLocked", (int)plot.PlotCrop.IsHarvestingDateLocked));

            // With a null filter, a set YieldUnitId and an ObjectiveYield of 12, the parameter
            // receives what ConvertToReferenceUnit returns for 12 in that unit, not 12 itself.
            // With a filter in any other mode, 12 is written unchanged.
            if (!GuidHelper.IsNullOrEmpty(plot.PlotCrop.YieldUnitId))
            {
                if (plot.PlotCrop.ObjectiveYield != null)
                {
                    if (plotFilter == null || plotFilter.UnitConversionMode == UnitConversionMode.BlobUnitConversion)
                    {
                        // The cast to Guid is reached only after the unit id has been checked as
                        // not null or empty.
                        command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ObjectiveYield", CommonUnitRuleDalService.ConvertToReferenceUnit((Guid)plot.PlotCrop.YieldUnitId, plot.PlotCrop.ObjectiveYield.Value, _unitConversions)));
                    }
                    else
                    {
                        command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ObjectiveYield", plot.PlotCrop.ObjectiveYield));
                    }
                }
                else
                {
                    // A null objective yield is passed on as it is, so the parameter is still
                    // added and keeps the parameter set the same whatever the yield holds.
                    command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ObjectiveYield", plot.PlotCrop.ObjectiveYield));
                }
            }
            else
            {
                command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ObjectiveYield", plot.PlotCrop.ObjectiveYield));
            }

            // Uses the same three-way test as the objective yield, but keyed on
            // RealizedYieldUnitId, so the realized and objective yields can be in different units.
            if (!GuidHelper.IsNullOrEmpty(plot.PlotCrop.RealizedYieldUnitId))
            {
                if (plot.PlotCrop.RealizedYield != null)
                {
                    if ((plotFilter == null || plotFilter.UnitConversionMode == UnitConversionMode.BlobUnitConversion))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@RealizedYield", CommonUnitRuleDalService.ConvertToReferenceUnit((Guid)plot.PlotCrop.RealizedYieldUnitId, plot.PlotCrop.RealizedYield, _unitConversions)));
                    }
                    else
                    {
                        command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@RealizedYield", plot.PlotCrop.RealizedYield));
                    }
                }
                else
                {
                    command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@RealizedYield", plot.PlotCrop.RealizedYield));
                }
            }
            else
            {
                command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@RealizedYield", plot.PlotCrop.RealizedYield));
            }

            // The realized unit id is written only when RealizedYieldUnitId is set. Otherwise null is
            // stored.
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@RealizedYieldUnitId", GuidHelper.IsNullOrEmpty(plot.PlotCrop.RealizedYieldUnitId) ? null : plot.PlotCrop.RealizedYieldUnitId));
            // Like the other lock flags, the lock state is cast to int and sent as its numeric
            // value.
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsRealizedYieldLocked", (int)plot.PlotCrop.IsRealizedYieldLocked));
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DestructionModeId", plot.PlotCrop.DestructionModeId));
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@RegrowthId", plot.PlotCrop.RegrowthId));
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@ResiduesId", plot.PlotCrop.ResiduesId));
            // The attachment kind enum is sent as its underlying integer.
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@AttachmentKindId", (int)plot.PlotCrop.AttachmentKind));
            command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsGrazedByDairyCows", plot.PlotCrop.IsGrazedByDairyCows));

            // Residue yield follows the same conversion rule, keyed on ResidueYieldUnitId.
            if (!GuidHelper.IsNullOrEmpty(plot.PlotCrop.ResidueYieldUnitId))
            {
                if (plot.PlotCrop.ResidueYield != null)
                {
                    if (plotFilter == null || plotFilter.UnitConversionMode == UnitConversionMode.BlobUnitConversion)
                    {
                        command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ResidueYield", CommonUnitRuleDalService.ConvertToReferenceUnit((Guid)plot.PlotCrop.ResidueYieldUnitId, plot.PlotCrop.ResidueYield.Value, _unitConversions)));
                    }
                    else
                    {
                        command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ResidueYield", plot.PlotCrop.ResidueYield));
                    }
                }
                else
                {
                    command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ResidueYield", plot.PlotCrop.ResidueYield));
                }
            }
            else
            {
                command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ResidueYield", plot.PlotCrop.ResidueYield));
            }

            // Unlike the yield and realized yield unit ids, this unit id is passed to the
            // parameter as it stands.
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ResidueYieldUnitId", plot.PlotCrop.ResidueYieldUnitId));
            command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsExportedGrapeStalks", plot.PlotCrop.IsExportedGrapeStalks));
        }

        /// <summary>
        /// Writes the plot surface and three spreading surfaces. Each is multiplied by
        /// plotUnitConversionValue when the filter is null or in BlobUnitConversion mode, kept as
        /// stored in KeepBlobUnit mode, and capped at 99999999999. PlotSPESpreadingSurfaces must
        /// hold at least three entries, read by position as manure, liquid manure and other
        /// surfaces; a shorter list makes the indexing throw.
        /// </summary>
        private static void SetUpdatePlotEnvironmentCommandParameters(SqlCommand command, PlotFilter plotFilter, Common.Parcels.Plot.Plot plot, decimal plotUnitConversionValue)
        {
            // Starting from the stored surface means the Surface parameter gets the unconverted
            // value for any filter mode that neither branch matches.
            decimal timeDeposit = plot.PlotSurfaces.Surface;
            if (plotFilter == null || plotFilter.UnitConversionMode == UnitConversionMode.BlobUnitConversion)
            {
                // For example, a surface of 50 with a conversion value of 10000 gives 500000. A
                // product above 99999999999 is cut down to that value by the check below.
                timeDeposit = plot.PlotSurfaces.Surface * plotUnitConversionValue;
            }
            else if (plotFilter != null && plotFilter.UnitConversionMode == UnitConversionMode.KeepBlobUnit)
            {
                timeDeposit = plot.PlotSurfaces.Surface;
            }
            // The cap is applied after conversion, so it limits the value actually written rather
            // than the stored one.
            if(timeDeposit > 99999999999)
            {
                timeDeposit = 99999999999;
            }

            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Surface", timeDeposit));
            // The unit id is written unchanged even when the surface value has been converted.
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SurfaceUnitId", plot.PlotSurfaces.SurfaceUnitId));

            if (plotFilter == null || plotFilter.UnitConversionMode == UnitConversionMode.BlobUnitConversion)
            {
                // Entry 0 supplies the manure spreading surface and its calculated flag.
                timeDeposit = plot.PlotSurfaces.PlotSPESpreadingSurfaces[0].SpreadingSurface * plotUnitConversionValue;
            }
            else if (plotFilter != null && plotFilter.UnitConversionMode == UnitConversionMode.KeepBlobUnit)
            {
                timeDeposit = plot.PlotSurfaces.PlotSPESpreadingSurfaces[0].SpreadingSurface;
            }
            if (timeDeposit > 99999999999)
            {
                timeDeposit = 99999999999;
            }
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SPEManureSurface", timeDeposit));
            // IsSurfaceCalculated is cast to short to match the small-int parameter.
            command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsSPEManureSurfaceCalcul", (short)plot.PlotSurfaces.PlotSPESpreadingSurfaces[0].IsSurfaceCalculated));

            if (plotFilter == null || plotFilter.UnitConversionMode == UnitConversionMode.BlobUnitConversion)
            {
                // Entry 1 supplies the liquid manure spreading surface, converted and capped in
                // the same way.
                timeDeposit = plot.PlotSurfaces.PlotSPESpreadingSurfaces[1].SpreadingSurface * plotUnitConversionValue;
            }
            else if (plotFilter != null && plotFilter.UnitConversionMode == UnitConversionMode.KeepBlobUnit)
            {
                timeDeposit = plot.PlotSurfaces.PlotSPESpreadingSurfaces[1].SpreadingSurface;
            }
            if (timeDeposit > 99999999999)
            {
                timeDeposit = 99999999999;
            }

            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SPELiquidManureSurface", timeDeposit));
            command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsSPELiquidManureSurfaceCalcul", (short)plot.PlotSurfaces.PlotSPESpreadingSurfaces[1].IsSurfaceCalculated));

            if (plotFilter == null || plotFilter.UnitConversionMode == UnitConversionMode.BlobUnitConversion)
            {
                // Entry 2 supplies the other spreading surface, converted and capped in the same
                // way.
                timeDeposit = plot.PlotSurfaces.PlotSPESpreadingSurfaces[2].SpreadingSurface * plotUnitConversionValue;
            }
            else if (plotFilter != null && plotFilter.UnitConversionMode == UnitConversionMode.KeepBlobUnit)
            {
                timeDeposit = plot.PlotSurfaces.PlotSPESpreadingSurfaces[2].SpreadingSurface;
            }
            if (timeDeposit > 99999999999)
            {
                timeDeposit = 99999999999;
            }

            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SPEOtherSurface", timeDeposit));
            command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsSPEOtherSurfaceCalcul", (short)plot.PlotSurfaces.PlotSPESpreadingSurfaces[2].IsSurfaceCalculated));

            command.Parameters.Add(SqlQueryService.CreateBoolParameter("@ZNTComputedWithSnas", plot.PlotSurfaces.ZNTComputedWithSnas));
            // ManureDeposit may be null. The null-conditional reads then give null for the deposit
            // date, the removal date and the effluent, so all three parameters are still added.
            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@ManureDepositDate", plot.ManureDeposit?.DepositDate));
            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@ManureRemovalDate", plot.ManureDeposit?.RemovalDate));
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@Effluent", plot.ManureDeposit?.Effluent, true));
        }
    }
}
