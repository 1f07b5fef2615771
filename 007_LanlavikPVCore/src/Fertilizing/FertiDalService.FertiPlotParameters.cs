/*
 * Fills an existing SqlCommand with every column value of one calculation plot, ready for a
 * statement that writes that plot. One static method in the partial FertiDalService clears the
 * command, adds the context and domain parameters, and then adds one named parameter per field of
 * fertiPlot.FertiPlotDescription. Most values pass straight through nullable parameter helpers, so
 * a null value reaches SQL as a null parameter. A few values are reshaped first: enum kinds become
 * nullable ints, the three meadow farming modes are expanded into fixed slots, and yields and soil
 * contents are multiplied by a factor looked up in unitConversions by their unit id. The caller
 * supplies that dictionary and runs the command afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Localization;
using Microsoft.Data.SqlClient;
namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Classe des interactions de la bibliothèque Lanlavik.PV.Common.Fertilizing.Beans avec la base de donnée
    /// </summary>
    public partial class FertiDalService
    {
        /// <summary>
        /// Renseigne les paramètres d'une commande SQL avec les caractéristiques d'une parcelle 
        /// </summary>
        /// <param name="fertiPlot">parcelle de calcul</param>
        /// <param name="unitConversions">conversions d'unités</param>
        /// <param name="command">commande SQL</param>
        static private void SetFertiPlotParameters(FertiPlot fertiPlot, Dictionary<Guid, decimal> unitConversions, SqlCommand command)
        {
            // Every call starts from an empty parameter list, so the same SqlCommand can be reused
            // for plot after plot; without the clear, a second call would add duplicate names and
            // SqlClient would reject the command.
            command.Parameters.Clear();
            // The sync context parameter and the domain id parameter go in before the plot
            // columns; both come from shared helpers, and SyncConcept is the class member that
            // selects the sync context for this service.
            SyncSqlQueryService.AddContextParameter(SyncConcept, command);
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

            // CityId is held as a string, unlike the other ids. A null or empty value becomes a
            // null @CityId. Anything else is parsed with new Guid(string), which throws
            // FormatException when the text is not a GUID, so a malformed CityId aborts the whole
            // parameter build.
            if (StringHelper.IsNullOrEmpty(fertiPlot.FertiPlotDescription.CityId))
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@CityId", null));
            else
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@CityId", new Guid(fertiPlot.FertiPlotDescription.CityId)));

            // @Id, @PlotId, @FarmId and @HarvestYearId use the non-nullable Guid helper, so these
            // values are always sent and are never turned into null parameters.
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", fertiPlot.Id));
            // Each soil content unit id is stored here as its own column. The same id is used
            // further down to pick the conversion factor for the matching soil content.
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@P2O5SoilContentUnitId", fertiPlot.FertiPlotDescription.P2O5SoilContentUnitId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@LinNBalanceStartDevelopmentId", fertiPlot.FertiPlotDescription.LinNBalanceStartDevelopmentId));
            // A data source kind of UndefinedSource is sent as null. Any other kind goes through
            // StringValueOf() and is then parsed as an integer with the invariant culture. If that
            // string is not a plain integer, Convert.ToInt32 throws FormatException. The cereals,
            // canola and soil analysis kinds below follow the same pattern.
            int? linNBalanceStartNAbsKindId = null;
            if (fertiPlot.FertiPlotDescription.LinNBalanceStartNAbsKind != FertiDataSourceKind.UndefinedSource)
                linNBalanceStartNAbsKindId = Convert.ToInt32(fertiPlot.FertiPlotDescription.LinNBalanceStartNAbsKind.StringValueOf(), CultureInfo.InvariantCulture);
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@LinNBalanceStartNAbsKindId", linNBalanceStartNAbsKindId));
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@ResiduesId", fertiPlot.FertiPlotDescription.ResiduesId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PastureAgeGpId", fertiPlot.FertiPlotDescription.PastureAgeGpId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@K2OSoilContentUnitId", fertiPlot.FertiPlotDescription.K2OSoilContentUnitId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@MgOSoilContentUnitId", fertiPlot.FertiPlotDescription.MgOSoilContentUnitId));
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@P2O5AnalysisKindId", fertiPlot.FertiPlotDescription.P2O5AnalysisKindId));
            // The SQL parameter name @LammasShootStopId differs from the property
            // LammasShootStopGpId. The command text matches parameters by name, so the parameter
            // name must be kept as it is.
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@LammasShootStopId", fertiPlot.FertiPlotDescription.LammasShootStopGpId));
            // Same conversion as the lin kind above: UndefinedSource becomes null, and any other
            // cereals kind becomes the integer parsed from its StringValueOf() text.
            int? cerealsNBalanceStartNAbsKindId = null;
            if (fertiPlot.FertiPlotDescription.CerealsNBalanceStartNAbsKind != FertiDataSourceKind.UndefinedSource)
                cerealsNBalanceStartNAbsKindId = Convert.ToInt32(fertiPlot.FertiPlotDescription.CerealsNBalanceStartNAbsKind.StringValueOf(), CultureInfo.InvariantCulture);
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@CerealsNBalanceStartNAbsKindId", cerealsNBalanceStartNAbsKindId));
            // Same conversion for the canola kind, sent as @CanolaNBalanceStartNAbsKindId.
            int? canolaNBalanceStartNAbsKindId = null;
            if (fertiPlot.FertiPlotDescription.CanolaNBalanceStartNAbsKind != FertiDataSourceKind.UndefinedSource)
                canolaNBalanceStartNAbsKindId = Convert.ToInt32(fertiPlot.FertiPlotDescription.CanolaNBalanceStartNAbsKind.StringValueOf(), CultureInfo.InvariantCulture);
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@CanolaNBalanceStartNAbsKindId", canolaNBalanceStartNAbsKindId));
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", fertiPlot.FertiPlotDescription.PlotId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@CropId", fertiPlot.FertiPlotDescription.CropId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NextUndersownCropId", fertiPlot.FertiPlotDescription.NextUndersownCropId));
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", fertiPlot.FertiPlotDescription.FarmId));
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", fertiPlot.FertiPlotDescription.HarvestYearId));
            // Same conversion for the soil analysis data source kind. It is sent as its own
            // parameter, separately from @SoilAnalysisId added a few lines below.
            int? soilAnalysisDataSourceKindId = null;
            if (fertiPlot.FertiPlotDescription.SoilAnalysisDataSourceKind != FertiDataSourceKind.UndefinedSource)
                soilAnalysisDataSourceKindId = Convert.ToInt32(fertiPlot.FertiPlotDescription.SoilAnalysisDataSourceKind.StringValueOf(), CultureInfo.InvariantCulture);
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@SoilAnalysisDataSourceKindId", soilAnalysisDataSourceKindId));
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@NBalanceStartDevelopmentId", fertiPlot.FertiPlotDescription.NBalanceStartDevelopmentId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PreviousPastureAgeGpId", fertiPlot.FertiPlotDescription.PreviousPastureAgeGpId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@YieldUnitId", fertiPlot.FertiPlotDescription.YieldUnitId));
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@DestructionModeId", fertiPlot.FertiPlotDescription.DestructionModeId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@SoilAnalysisId", fertiPlot.FertiPlotDescription.SoilAnalysisId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PenultimatePastureAgeGpId", fertiPlot.FertiPlotDescription.PenultimatePastureAgeGpId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PreviousYieldUnitId", fertiPlot.FertiPlotDescription.PreviousYieldUnitId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PenultimateYieldUnitId", fertiPlot.FertiPlotDescription.PenultimateYieldUnitId));
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@PenultimateResiduesId", fertiPlot.FertiPlotDescription.PenultimateResiduesId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@SoilKindId", fertiPlot.FertiPlotDescription.SoilKindId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PreviousCropId", fertiPlot.FertiPlotDescription.PreviousCropId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PenultimateCropId", fertiPlot.FertiPlotDescription.PenultimateCropId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@UndersownCropId", fertiPlot.FertiPlotDescription.UndersownCropId));
            // From here to the meadow block, each value goes into the parameter helper that
            // matches its C# type (decimal, bool, date, small int) and is not changed on the way.
            // A null nullable value becomes a null parameter.
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@LittleStoneContent", fertiPlot.FertiPlotDescription.LittleStoneContent));
            command.Parameters.Add(SqlQueryService.CreateNullableBoolParameter("@IsIrrigated", fertiPlot.FertiPlotDescription.IsIrrigated));
            // @IsDrained uses the non-nullable bool helper, while @IsIrrigated above uses the
            // nullable one. IsDrained is therefore always sent as true or false, but IsIrrigated
            // may be null.
            command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsDrained", fertiPlot.FertiPlotDescription.IsDrained));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@IrrigationQuantity", fertiPlot.FertiPlotDescription.IrrigationQuantity));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@IrrigationConcentrationNO3", fertiPlot.FertiPlotDescription.IrrigationConcentrationNO3));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@IrrigationConcentrationP2O5", fertiPlot.FertiPlotDescription.IrrigationConcentrationP2O5));
            // IsChecked goes through the helper that takes a bool and builds a short-typed
            // parameter. The column is read with that type, not as a bit.
            command.Parameters.Add(SqlQueryService.CreateShortWithBoolParameter("@IsChecked", fertiPlot.FertiPlotDescription.IsChecked));
            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@UndersownCropSowingDate", fertiPlot.FertiPlotDescription.UndersownCropSowingDate));
            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@UndersownCropDestructionDate", fertiPlot.FertiPlotDescription.UndersownCropDestructionDate));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@VarietyId", fertiPlot.FertiPlotDescription.VarietyId));
            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@HarvestingDate", fertiPlot.FertiPlotDescription.HarvestingDate));
            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@NBalanceStartingDate", fertiPlot.FertiPlotDescription.NBalanceStartingDate));
            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@HaulmStrippingDate", fertiPlot.FertiPlotDescription.HaulmStrippingDate));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@NBalanceStartDensity", fertiPlot.FertiPlotDescription.NBalanceStartDensity));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@NAbsorbedCereals", fertiPlot.FertiPlotDescription.NAbsorbedCereals));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@NAbsorbedLin", fertiPlot.FertiPlotDescription.NAbsorbedLin));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@NAbsorbedCanola", fertiPlot.FertiPlotDescription.NAbsorbedCanola));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@CanolaFreshWeightBegWinter", fertiPlot.FertiPlotDescription.CanolaFreshWeightBegWinter));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@CanolaFreshWeightEndWinter", fertiPlot.FertiPlotDescription.CanolaFreshWeightEndWinter));
            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@SowingDate", fertiPlot.FertiPlotDescription.SowingDate));
            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@DestructionDate", fertiPlot.FertiPlotDescription.DestructionDate));
            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@PreviousDestructionDate", fertiPlot.FertiPlotDescription.PreviousDestructionDate));
            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@PenultimateDestructionDate", fertiPlot.FertiPlotDescription.PenultimateDestructionDate));
            // MeadowDestrSince10Years, IsWheatOnWheat, IsFrostRivenPulseCropAssociated,
            // HasPreviousSulfurIntakes and UseMinValueDose all go through the nullable small-int
            // helper, so their columns hold small integers that may be null.
            command.Parameters.Add(SqlQueryService.CreateNullableSmallIntParameter("@MeadowDestrSince10Years", fertiPlot.FertiPlotDescription.MeadowDestrSince10Years));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@ClayContent", fertiPlot.FertiPlotDescription.ClayContent));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@TotalCaCO3Content", fertiPlot.FertiPlotDescription.TotalCaCO3Content));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@OrganicMatter", fertiPlot.FertiPlotDescription.OrganicMatter));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@TotalCarbon", fertiPlot.FertiPlotDescription.TotalCarbon));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@CNRatio", fertiPlot.FertiPlotDescription.CNRatio));
            command.Parameters.Add(SqlQueryService.CreateNullableSmallIntParameter("@IsWheatOnWheat", fertiPlot.FertiPlotDescription.IsWheatOnWheat));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PenultimateIrrigationIntakes", fertiPlot.FertiPlotDescription.PenultimateIrrigationIntakes));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PreviousIrrigationIntakes", fertiPlot.FertiPlotDescription.PreviousIrrigationIntakes));
            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@NextUndersownCropSowingDate", fertiPlot.FertiPlotDescription.NextUndersownCropSowingDate));
            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingAbsorbDate", fertiPlot.FertiPlotDescription.EndingAbsorbDate));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@LivestockUnitDaysFarmingMode", fertiPlot.FertiPlotDescription.LivestockUnitDaysFarmingMode));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@LivestockUnitFarmingMode", fertiPlot.FertiPlotDescription.LivestockUnitFarmingMode));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@MeadowDaysFarmingMode", fertiPlot.FertiPlotDescription.MeadowDaysFarmingMode));
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@PreviousResiduesId", fertiPlot.FertiPlotDescription.PreviousResiduesId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@CropSystemId", fertiPlot.FertiPlotDescription.CropSystemId));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@CEC", fertiPlot.FertiPlotDescription.CEC));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@H2OpH", fertiPlot.FertiPlotDescription.H2OpH));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@FineSilt", fertiPlot.FertiPlotDescription.FineSilt));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@CoarseSilt", fertiPlot.FertiPlotDescription.CoarseSilt));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@FineSand", fertiPlot.FertiPlotDescription.FineSand));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@CoarseSand", fertiPlot.FertiPlotDescription.CoarseSand));

            // The three farming mode slots stay null unless the description holds at least one
            // meadow farming mode.
            MeadowFarmingMode fmMode1 = null;
            MeadowFarmingMode fmMode2 = null;
            MeadowFarmingMode fmMode3 = null;
            // FertilizingRule.GetMeadowFarmingMode is asked for positions 1, 2 and 3 in turn. Any
            // position it does not find returns null, and that slot's parameters are sent as null.
            if (fertiPlot.FertiPlotDescription.MeadowFarmingModes.IsNotNullOrEmpty())
            {
                fmMode1 = FertilizingRule.GetMeadowFarmingMode(fertiPlot.FertiPlotDescription.MeadowFarmingModes, 1);
                fmMode2 = FertilizingRule.GetMeadowFarmingMode(fertiPlot.FertiPlotDescription.MeadowFarmingModes, 2);
                fmMode3 = FertilizingRule.GetMeadowFarmingMode(fertiPlot.FertiPlotDescription.MeadowFarmingModes, 3);
            }
            // The null-conditional ?. turns a missing slot into a null id and a null rate. For
            // example, a plot with only a first mode sends @MeadowFarmingMode2Id,
            // @MeadowFarmingMode3Id, @ObjectiveYieldDistribRate2 and @ObjectiveYieldDistribRate3
            // as null.
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@MeadowFarmingMode1Id", fmMode1?.MeadowFarmingModeId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@MeadowFarmingMode2Id", fmMode2?.MeadowFarmingModeId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@MeadowFarmingMode3Id", fmMode3?.MeadowFarmingModeId));
            // Each slot's MeadowFarmingModeYieldRate is sent without change as that slot's
            // objective yield distribution rate.
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@ObjectiveYieldDistribRate1", fmMode1?.MeadowFarmingModeYieldRate));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@ObjectiveYieldDistribRate2", fmMode2?.MeadowFarmingModeYieldRate));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@ObjectiveYieldDistribRate3", fmMode3?.MeadowFarmingModeYieldRate));
            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@PrevNBalanceStartingDate", fertiPlot.FertiPlotDescription.PrevNBalanceStartingDate));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PreviousUndersownCropId", fertiPlot.FertiPlotDescription.PreviousUndersownCropId));
            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@PrevUndersownCropDestructDate", fertiPlot.FertiPlotDescription.PrevUndersownCropDestructDate));
            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@RaisingDate", fertiPlot.FertiPlotDescription.RaisingDate));
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@UsefulTank", fertiPlot.FertiPlotDescription.UsefulTank));
            // The parameter name @IsFrostRivenPulseCropAsso is shorter than the property
            // IsFrostRivenPulseCropAssociated. The SQL text matches the parameter name, not the
            // property name.
            command.Parameters.Add(SqlQueryService.CreateNullableSmallIntParameter("@IsFrostRivenPulseCropAsso", fertiPlot.FertiPlotDescription.IsFrostRivenPulseCropAssociated));
            // The pluviometry data source kind is converted differently from the kinds above: the
            // enum is cast straight to its underlying int instead of being parsed from
            // StringValueOf(). UndefinedSource still becomes null. FertiPlotPluvio is dereferenced
            // here without a null check, so the description must carry a pluvio object.
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@PluvioDataSourceKindId", fertiPlot.FertiPlotDescription.FertiPlotPluvio.DataSourceKind != PluvioDataSourceKind.UndefinedSource ? (int?)fertiPlot.FertiPlotDescription.FertiPlotPluvio.DataSourceKind : null));
            // The monthly rainfall values from August to July, then the yearly total, are sent as
            // they are, one parameter per month.
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioAugust", fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioAugust));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioSeptember", fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioSeptember));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioOctober", fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioOctober));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioNovember", fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioNovember));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioDecember", fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioDecember));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioJanuary", fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioJanuary));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioFebruary", fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioFebruary));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioMarch", fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioMarch));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioApril", fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioApril));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioMay", fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioMay));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioJune", fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioJune));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioJuly", fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioJuly));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioYear", fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioYear));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NextCropId", fertiPlot.FertiPlotDescription.NextCropId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PostNextCropId", fertiPlot.FertiPlotDescription.PostNextCropId));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PreviousRemainsAfterWinter", fertiPlot.FertiPlotDescription.PreviousRemainsAfterWinter));
            command.Parameters.Add(SqlQueryService.CreateNullableSmallIntParameter("@HasPreviousSulfurIntakes", fertiPlot.FertiPlotDescription.HasPreviousSulfurIntakes));
            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@PreviousHarvestingDate", fertiPlot.FertiPlotDescription.PreviousHarvestingDate));
            command.Parameters.Add(SqlQueryService.CreateNullableSmallIntParameter("@UseMinValueDose", fertiPlot.FertiPlotDescription.UseMinValueDose));
            // A yield or soil content is converted only when both the value and its unit id are
            // set. The value is multiplied by unitConversions[unitId]; for example, 8 with a
            // factor of 10 sends 80. If either the value or the unit id is missing, the parameter
            // is null. A unit id that is set but not a key of the dictionary makes the indexer
            // throw KeyNotFoundException.
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@ObjectiveYield", fertiPlot.FertiPlotDescription.ObjectiveYield != null && !GuidHelper.IsNullOrEmpty(fertiPlot.FertiPlotDescription.YieldUnitId) ? fertiPlot.FertiPlotDescription.ObjectiveYield * unitConversions[(Guid)fertiPlot.FertiPlotDescription.YieldUnitId] : null));
            // Previous and penultimate yields use the same rule as the objective yield, each with
            // its own unit id. A yield recorded in a different unit therefore gets its own factor.
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PreviousYield", fertiPlot.FertiPlotDescription.PreviousYield != null && !GuidHelper.IsNullOrEmpty(fertiPlot.FertiPlotDescription.PreviousYieldUnitId) ? fertiPlot.FertiPlotDescription.PreviousYield * unitConversions[(Guid)fertiPlot.FertiPlotDescription.PreviousYieldUnitId] : null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PenultimateYield", fertiPlot.FertiPlotDescription.PenultimateYield != null && !GuidHelper.IsNullOrEmpty(fertiPlot.FertiPlotDescription.PenultimateYieldUnitId) ? fertiPlot.FertiPlotDescription.PenultimateYield * unitConversions[(Guid)fertiPlot.FertiPlotDescription.PenultimateYieldUnitId] : null));
            // P2O5, K2O and MgO soil contents follow the yield rule, scaled by the factor of their
            // unit id that was stored above. When the unit id is empty, the content is sent as
            // null even if a number was entered.
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@P2O5SoilContent", fertiPlot.FertiPlotDescription.P2O5SoilContent != null && !GuidHelper.IsNullOrEmpty(fertiPlot.FertiPlotDescription.P2O5SoilContentUnitId) ? fertiPlot.FertiPlotDescription.P2O5SoilContent * unitConversions[(Guid)fertiPlot.FertiPlotDescription.P2O5SoilContentUnitId] : null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@K2OSoilContent", fertiPlot.FertiPlotDescription.K2OSoilContent != null && !GuidHelper.IsNullOrEmpty(fertiPlot.FertiPlotDescription.K2OSoilContentUnitId) ? fertiPlot.FertiPlotDescription.K2OSoilContent * unitConversions[(Guid)fertiPlot.FertiPlotDescription.K2OSoilContentUnitId] : null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@MgOSoilContent", fertiPlot.FertiPlotDescription.MgOSoilContent != null && !GuidHelper.IsNullOrEmpty(fertiPlot.FertiPlotDescription.MgOSoilContentUnitId) ? fertiPlot.FertiPlotDescription.MgOSoilContent * unitConversions[(Guid)fertiPlot.FertiPlotDescription.MgOSoilContentUnitId] : null));
            // TheoricYield is multiplied by 100 before storage. For example, 0.85 is sent as 85,
            // and null stays null.
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@TheoricYield", fertiPlot.FertiPlotDescription.TheoricYield != null ? fertiPlot.FertiPlotDescription.TheoricYield * 100 : null));
            // SoilDepth and SamplingDepth are multiplied by 0.01. For example, 30 is sent as 0.30
            // and 90 as 0.90; a null value stays null.
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@SoilDepth", fertiPlot.FertiPlotDescription.SoilDepth != null ? fertiPlot.FertiPlotDescription.SoilDepth * 0.01M : null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@SamplingDepth", fertiPlot.FertiPlotDescription.SamplingDepth != null ? fertiPlot.FertiPlotDescription.SamplingDepth * 0.01M : null));
            // Residue yields are multiplied by 1000 and then divided by 10000, a net factor of
            // 0.1. For example, 5 gives 5000 / 10000 = 0.5. Decimal arithmetic keeps the fraction
            // exactly.
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PreviousYieldResidues", fertiPlot.FertiPlotDescription.PreviousYieldResidues != null ? fertiPlot.FertiPlotDescription.PreviousYieldResidues * 1000 / 10000 : null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PenultimateYieldResidues", fertiPlot.FertiPlotDescription.PenultimateYieldResidues != null ? fertiPlot.FertiPlotDescription.PenultimateYieldResidues * 1000 / 10000 : null));
            // The OAD id is sent only when the plot has an OADDescription; otherwise
            // @FertiPlotOADId is null. The (Guid?) cast gives both branches of the conditional the
            // same nullable type.
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FertiPlotOADId", fertiPlot.OADDescription != null ? fertiPlot.OADDescription.Id : (Guid?)null));
            // The modification date is read from DateTime.Now at the moment the parameters are
            // built. This is local machine time, not UTC, and it is taken anew on every call.
            command.Parameters.Add(SqlQueryService.CreateDateParameter("@LastModificationDate", DateTime.Now));
            // The comment text goes through the string helper with its flag set to false. The
            // plot's Comment property is passed without change.
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@Comment", fertiPlot.FertiPlotDescription.Comment, false));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ResidueYieldUnitId", fertiPlot.FertiPlotDescription.ResidueYieldUnitId));
            // ResidueYield converts only when its unit id is set and is a key of unitConversions.
            // Unlike the yields above, it never throws on an unknown unit: the raw value is sent
            // instead. For example, 4 with factor 10 sends 40, and 4 with an unknown unit sends 4.
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@ResidueYield", fertiPlot.FertiPlotDescription.ResidueYield != null && !GuidHelper.IsNullOrEmpty(fertiPlot.FertiPlotDescription.ResidueYieldUnitId) && unitConversions.ContainsKey((Guid)fertiPlot.FertiPlotDescription.ResidueYieldUnitId) ? fertiPlot.FertiPlotDescription.ResidueYield * unitConversions[(Guid)fertiPlot.FertiPlotDescription.ResidueYieldUnitId] : fertiPlot.FertiPlotDescription.ResidueYield));
            // @IsExportedGrapeStalks uses the non-nullable bool helper, so it is always sent as
            // true or false. It is the last parameter the command needs before the caller executes
            // it.
            command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsExportedGrapeStalks", fertiPlot.FertiPlotDescription.IsExportedGrapeStalks));
        }
    }
}
