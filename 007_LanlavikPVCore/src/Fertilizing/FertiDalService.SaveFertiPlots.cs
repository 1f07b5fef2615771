/*
 * Saves a batch of fertilization plot records to PV.FertiPlot inside one transaction scope,
 * together with the related data handled by the Process steps. The input is split by Id: records
 * already stored are updated, and the rest are inserted. Before the inserts, each new record's
 * FarmId is compared with the farm its plot belongs to, and any mismatched record is dropped.
 * After the rows are written, a chain of Process steps handles the related data, each step started
 * through businessResult. That one businessResult collects every step's outcome and decides
 * whether the transaction is completed. The local fertiPlot variable tracks the record being
 * written, so that a SqlException can be analyzed against it.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using System;
using Microsoft.Data.SqlClient;
using System.Data.Common;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.Fertilizing
{
    public partial class FertiDalService
    {
        /// <summary>
        /// Writes every record of fertiPlots and returns nothing: outcomes go into businessResult.
        /// The caller's fertiPlots collection can come back smaller than it went in, because new
        /// records whose farm disagrees with their plot's farm are removed from it. connect is
        /// passed only to the DalHelper calls, which choose the transaction scope option and the
        /// connection used for this call.
        /// </summary>
        public static void SaveFertiPlots(FertiPlotCollection fertiPlots, FertiPlotFilter fertiPlotFilter, Connect connect, BusinessResult businessResult)
        {
            // Both argument checks run before any transaction scope or connection exists, so
            // whatever they do with a null argument, nothing has been opened yet.
            ParameterHelper.CheckNullParameter(fertiPlots, nameof(fertiPlots));
            ParameterHelper.CheckNullParameter(fertiPlotFilter, nameof(fertiPlotFilter));
            // fertiPlotFilter is read only here, and only through its FilterInfoLevels value. The
            // check receives the result of comparing it with FertiPlotDescriptionFilterOnly, not
            // the filter itself.
            SyncSqlQueryService.CheckSyncNullParameter(fertiPlotFilter.FilterInfoLevels == FilterInfoLevels.FertiPlotDescriptionFilterOnly);

            // When the caller passes null, a fresh local result takes its place. The caller's
            // variable is not updated, so that caller cannot read the outcome, although the result
            // still decides whether the scope is completed at the end.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Traces duplicate records in the full input under this label. The second call,
            // further down, uses a different label so the two points can be told apart in the
            // trace.
            AddTraceToDuplicateFertiPlot(fertiPlots, "PV.FertiDalService.SaveFertiPlots - fertiPlots");

            // Declared outside the try so the finally block can hand it back. It stays null if
            // GetConnectLocal throws before assigning it.
            Connect connectLocal = null;
            // Every write below runs inside this scope. Disposing the scope without calling
            // Complete abandons the transaction, so nothing written here persists unless
            // businessResult is still successful at the end.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    // Holds the record whose SQL command runs at that moment, so the catch block
                    // can give that record to the exception analyzer. After the loops it still
                    // holds the last record written, so an exception from a later step that
                    // reaches the catch is analyzed against that record.
                    FertiPlot fertiPlot = null;
                    // All queries and commands of this method, and the Process steps, share this
                    // connection, so they all take part in the same transaction scope.
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    // The conversion lookup reports into its own result, which is merged into the
                    // main one just below, so its messages join the main result. The update loop
                    // below does not check businessResult, so it runs even if this lookup reported
                    // a failure. The insert block does check it.
                    BusinessResult businessResultCommonUnitRuleDalService = new BusinessResult();

                    // Loads a map from Guid keys to decimal values for the FertiUnits usage kind.
                    // The same map is handed unchanged to every SetFertiPlotParameters call, for
                    // both updates and inserts.
                    Dictionary<Guid, decimal> unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.FertiUnits, connectLocal, businessResultCommonUnitRuleDalService);
                    businessResult.Merge(businessResultCommonUnitRuleDalService);

                    // The column list and the VALUES list are in the same order, and every @ name
                    // has to be set on the command by SetFertiPlotParameters. Adding a column
                    // therefore means editing both lists here, the UPDATE below if the column is
                    // editable, and the parameter setter.
                    string currentLevelQueryAdd = @" INSERT INTO PV.FertiPlot (
                                            PV.FertiPlot.Id
                                            , PV.FertiPlot.DomainId
                                            , PV.FertiPlot.Comment
                                            , PV.FertiPlot.P2O5SoilContentUnitId
                                            , PV.FertiPlot.LinNBalanceStartNAbsKindId
                                            , PV.FertiPlot.ResiduesId
                                            , PV.FertiPlot.PastureAgeGpId
                                            , PV.FertiPlot.K2OSoilContentUnitId
                                            , PV.FertiPlot.MgOSoilContentUnitId
                                            , PV.FertiPlot.P2O5AnalysisKindId
                                            , PV.FertiPlot.LammasShootStopId
                                            , PV.FertiPlot.CerealsNBalanceStartNAbsKindId
                                            , PV.FertiPlot.CanolaNBalanceStartNAbsKindId
                                            , PV.FertiPlot.PlotId
                                            , PV.FertiPlot.CropId
                                            , PV.FertiPlot.NextUndersownCropId
                                            , PV.FertiPlot.FarmId
                                            , PV.FertiPlot.HarvestYearId
                                            , PV.FertiPlot.SoilAnalysisDataSourceKindId
                                            , PV.FertiPlot.NBalanceStartDevelopmentId
                                            , PV.FertiPlot.LinNBalanceStartDevelopmentId
                                            , PV.FertiPlot.PreviousPastureAgeGpId
                                            , PV.FertiPlot.YieldUnitId
                                            , PV.FertiPlot.DestructionModeId
                                            , PV.FertiPlot.SoilAnalysisId
                                            , PV.FertiPlot.PenultimatePastureAgeGpId
                                            , PV.FertiPlot.CityId
                                            , PV.FertiPlot.PreviousYieldUnitId
                                            , PV.FertiPlot.PenultimateYieldUnitId
                                            , PV.FertiPlot.PenultimateResiduesId
                                            , PV.FertiPlot.SoilKindId
                                            , PV.FertiPlot.PreviousCropId
                                            , PV.FertiPlot.PenultimateCropId
                                            , PV.FertiPlot.UndersownCropId
                                            , PV.FertiPlot.SoilDepth
                                            , PV.FertiPlot.LittleStoneContent
                                            , PV.FertiPlot.IsIrrigated
                                            , PV.FertiPlot.IrrigationQuantity
                                            , PV.FertiPlot.IrrigationConcentrationNO3
                                            , PV.FertiPlot.IrrigationConcentrationP2O5
                                            , PV.FertiPlot.IsChecked
                                            , PV.FertiPlot.UndersownCropSowingDate
                                            , PV.FertiPlot.UndersownCropDestructionDate
                                            , PV.FertiPlot.ObjectiveYield
                                            , PV.FertiPlot.TheoricYield
                                            , PV.FertiPlot.VarietyId
                                            , PV.FertiPlot.HarvestingDate
                                            , PV.FertiPlot.NBalanceStartingDate
                                            , PV.FertiPlot.HaulmStrippingDate
                                            , PV.FertiPlot.NBalanceStartDensity
                                            , PV.FertiPlot.NAbsorbedCereals
                                            , PV.FertiPlot.NAbsorbedLin
                                            , PV.FertiPlot.NAbsorbedCanola
                                            , PV.FertiPlot.CanolaFreshWeightBegWinter
                                            , PV.FertiPlot.CanolaFreshWeightEndWinter
                                            , PV.FertiPlot.PreviousYield
                                            , PV.FertiPlot.PenultimateYield
                                            , PV.FertiPlot.SowingDate
                                            , PV.FertiPlot.DestructionDate
                                            , PV.FertiPlot.PreviousDestructionDate
                                            , PV.FertiPlot.PenultimateDestructionDate
                                            , PV.FertiPlot.MeadowDestrSince10Years
                                            , PV.FertiPlot.ClayContent
                                            , PV.FertiPlot.TotalCaCO3Content
                                            , PV.FertiPlot.OrganicMatter
                                            , PV.FertiPlot.TotalCarbon
                                            , PV.FertiPlot.CNRatio
                                            , PV.FertiPlot.IsWheatOnWheat
                                            , PV.FertiPlot.PenultimateIrrigationIntakes
                                            , PV.FertiPlot.PreviousIrrigationIntakes
                                            , PV.FertiPlot.NextUndersownCropSowingDate
                                            , PV.FertiPlot.EndingAbsorbDate
                                            , PV.FertiPlot.PreviousYieldResidues
                                            , PV.FertiPlot.PenultimateYieldResidues
                                            , PV.FertiPlot.PreviousRemainsAfterWinter
                                            , PV.FertiPlot.P2O5SoilContent
                                            , PV.FertiPlot.K2OSoilContent
                                            , PV.FertiPlot.MgOSoilContent
                                            , PV.FertiPlot.ObjectiveYieldDistribRate1
                                            , PV.FertiPlot.ObjectiveYieldDistribRate2
                                            , PV.FertiPlot.ObjectiveYieldDistribRate3
                                            , PV.FertiPlot.LivestockUnitDaysFarmingMode
                                            , PV.FertiPlot.LivestockUnitFarmingMode
                                            , PV.FertiPlot.MeadowDaysFarmingMode
                                            , PV.FertiPlot.PreviousResiduesId
                                            , PV.FertiPlot.CropSystemId
                                            , PV.FertiPlot.CEC
                                            , PV.FertiPlot.H2OpH
                                            , PV.Fertiplot.MeadowFarmingMode1Id
                                            , PV.Fertiplot.MeadowFarmingMode2Id
                                            , PV.Fertiplot.MeadowFarmingMode3Id
                                            , PV.FertiPlot.PrevNBalanceStartingDate
                                            , PV.FertiPlot.PreviousUndersownCropId
                                            , PV.FertiPlot.PrevUndersownCropDestructDate
                                            , PV.FertiPlot.RaisingDate
                                            , PV.FertiPlot.UsefulTank
                                            , PV.FertiPlot.FertiPlotOADId
                                            , PV.FertiPlot.IsFrostRivenPulseCropAsso
                                            , PV.FertiPlot.PluvioDataSourceKindId
                                            , PV.FertiPlot.PluvioAugust
                                            , PV.FertiPlot.PluvioSeptember
                                            , PV.FertiPlot.PluvioOctober
                                            , PV.FertiPlot.PluvioNovember
                                            , PV.FertiPlot.PluvioDecember
                                            , PV.FertiPlot.PluvioJanuary
                                            , PV.FertiPlot.PluvioFebruary
                                            , PV.FertiPlot.PluvioMarch
                                            , PV.FertiPlot.PluvioApril
                                            , PV.FertiPlot.PluvioMay
                                            , PV.FertiPlot.PluvioJune
                                            , PV.FertiPlot.PluvioJuly
                                            , PV.FertiPlot.PluvioYear
                                            , PV.FertiPlot.SamplingDepth
                                            , PV.FertiPlot.NextCropId
                                            , PV.FertiPlot.PostNextCropId
                                            , PV.FertiPlot.LastModificationDate
                                            , PV.FertiPlot.CoarseSilt
                                            , PV.FertiPlot.FineSilt
                                            , PV.FertiPlot.CoarseSand
                                            , PV.FertiPlot.FineSand
                                            , PV.FertiPlot.HasPreviousSulfurIntakes
                                            , PV.FertiPlot.PreviousHarvestingDate
                                            , PV.FertiPlot.UseMinValueDose
                                            , PV.FertiPlot.IsDrained
                                            , PV.FertiPlot.ResidueYieldUnitId
                                            , PV.FertiPlot.ResidueYield
                                            , PV.FertiPlot.IsExportedGrapeStalks
                                            ) VALUES (
                                            @Id
                                            , @DomainId
                                            , @Comment
                                            , @P2O5SoilContentUnitId
                                            , @LinNBalanceStartNAbsKindId
                                            , @ResiduesId
                                            , @PastureAgeGpId
                                            , @K2OSoilContentUnitId
                                            , @MgOSoilContentUnitId
                                            , @P2O5AnalysisKindId
                                            , @LammasShootStopId
                                            , @CerealsNBalanceStartNAbsKindId
                                            , @CanolaNBalanceStartNAbsKindId
                                            , @PlotId
                                            , @CropId
                                            , @NextUndersownCropId
                                            , @FarmId
                                            , @HarvestYearId
                                            , @SoilAnalysisDataSourceKindId
                                            , @NBalanceStartDevelopmentId
                                            , @LinNBalanceStartDevelopmentId
                                            , @PreviousPastureAgeGpId
                                            , @YieldUnitId
                                            , @DestructionModeId
                                            , @SoilAnalysisId
                                            , @PenultimatePastureAgeGpId
                                            , @CityId
                                            , @PreviousYieldUnitId
                                            , @PenultimateYieldUnitId
                                            , @PenultimateResiduesId
                                            , @SoilKindId
                                            , @PreviousCropId
                                            , @PenultimateCropId
                                            , @UndersownCropId
                                            , @SoilDepth
                                            , @LittleStoneContent
                                            , @IsIrrigated
                                            , @IrrigationQuantity
                                            , @IrrigationConcentrationNO3
                                            , @IrrigationConcentrationP2O5
                                            , @IsChecked
                                            , @UndersownCropSowingDate
                                            , @UndersownCropDestructionDate
                                            , @ObjectiveYield
                                            , @TheoricYield
                                            , @VarietyId
                                            , @HarvestingDate
                                            , @NBalanceStartingDate
                                            , @HaulmStrippingDate
                                            , @NBalanceStartDensity
                                            , @NAbsorbedCereals
                                            , @NAbsorbedLin
                                            , @NAbsorbedCanola
                                            , @CanolaFreshWeightBegWinter
                                            , @CanolaFreshWeightEndWinter
                                            , @PreviousYield
                                            , @PenultimateYield
                                            , @SowingDate
                                            , @DestructionDate
                                            , @PreviousDestructionDate
                                            , @PenultimateDestructionDate
                                            , @MeadowDestrSince10Years
                                            , @ClayContent
                                            , @TotalCaCO3Content
                                            , @OrganicMatter
                                            , @TotalCarbon
                                            , @CNRatio
                                            , @IsWheatOnWheat
                                            , @PenultimateIrrigationIntakes
                                            , @PreviousIrrigationIntakes
                                            , @NextUndersownCropSowingDate
                                            , @EndingAbsorbDate
                                            , @PreviousYieldResidues
                                            , @PenultimateYieldResidues
                                            , @PreviousRemainsAfterWinter
                                            , @P2O5SoilContent
                                            , @K2OSoilContent
                                            , @MgOSoilContent
                                            , @ObjectiveYieldDistribRate1
                                            , @ObjectiveYieldDistribRate2
                                            , @ObjectiveYieldDistribRate3
                                            , @LivestockUnitDaysFarmingMode
                                            , @LivestockUnitFarmingMode
                                            , @MeadowDaysFarmingMode
                                            , @PreviousResiduesId
                                            , @CropSystemId
                                            , @CEC
                                            , @H2OpH
                                            , @MeadowFarmingMode1Id
                                            , @MeadowFarmingMode2Id
                                            , @MeadowFarmingMode3Id
                                            , @PrevNBalanceStartingDate
                                            , @PreviousUndersownCropId
                                            , @PrevUndersownCropDestructDate
                                            , @RaisingDate
                                            , @UsefulTank
                                            , @FertiPlotOADId
                                            , @IsFrostRivenPulseCropAsso
                                            , @PluvioDataSourceKindId
                                            , @PluvioAugust
                                            , @PluvioSeptember
                                            , @PluvioOctober
                                            , @PluvioNovember
                                            , @PluvioDecember
                                            , @PluvioJanuary
                                            , @PluvioFebruary
                                            , @PluvioMarch
                                            , @PluvioApril
                                            , @PluvioMay
                                            , @PluvioJune
                                            , @PluvioJuly
                                            , @PluvioYear
                                            , @SamplingDepth
                                            , @NextCropId
                                            , @PostNextCropId
                                            , @LastModificationDate
                                            , @CoarseSilt
                                            , @FineSilt
                                            , @CoarseSand
                                            , @FineSand
                                            , @HasPreviousSulfurIntakes
                                            , @PreviousHarvestingDate
                                            , @UseMinValueDose
                                            , @IsDrained
                                            , @ResidueYieldUnitId
                                            , @ResidueYield
                                            , @IsExportedGrapeStalks 
                                            );
                                           ";

                    // Sets the same columns as the INSERT except Id, DomainId, FarmId and
                    // HarvestYearId. A stored row therefore keeps its farm and harvest year
                    // whatever the incoming record holds. The row is matched on both DomainId and
                    // Id, while existence is judged on Id alone, and the affected-row count is not
                    // read.
                    string currentLevelQueryUpdate = @"  UPDATE PV.FertiPlot
                                                SET PV.FertiPlot.P2O5SoilContentUnitId = @P2O5SoilContentUnitId
                                                , PV.FertiPlot.LinNBalanceStartDevelopmentId = @LinNBalanceStartDevelopmentId
                                                , PV.FertiPlot.LinNBalanceStartNAbsKindId = @LinNBalanceStartNAbsKindId
                                                , PV.FertiPlot.ResiduesId = @ResiduesId
                                                , PV.FertiPlot.PastureAgeGpId = @PastureAgeGpId
                                                , PV.FertiPlot.K2OSoilContentUnitId = @K2OSoilContentUnitId
                                                , PV.FertiPlot.P2O5AnalysisKindId = @P2O5AnalysisKindId
                                                , PV.FertiPlot.MgOSoilContentUnitId = @MgOSoilContentUnitId
                                                , PV.FertiPlot.LammasShootStopId = @LammasShootStopId
                                                , PV.FertiPlot.CerealsNBalanceStartNAbsKindId = @CerealsNBalanceStartNAbsKindId
                                                , PV.FertiPlot.CanolaNBalanceStartNAbsKindId = @CanolaNBalanceStartNAbsKindId
                                                , PV.FertiPlot.PlotId = @PlotId
                                                , PV.FertiPlot.CropId = @CropId
                                                , PV.FertiPlot.NextUndersownCropId = @NextUndersownCropId
                                                , PV.FertiPlot.SoilAnalysisDataSourceKindId = @SoilAnalysisDataSourceKindId
                                                , PV.FertiPlot.NBalanceStartDevelopmentId = @NBalanceStartDevelopmentId
                                                , PV.FertiPlot.PreviousPastureAgeGpId = @PreviousPastureAgeGpId
                                                , PV.FertiPlot.YieldUnitId = @YieldUnitId
                                                , PV.FertiPlot.DestructionModeId = @DestructionModeId
                                                , PV.FertiPlot.SoilAnalysisId = @SoilAnalysisId
                                                , PV.FertiPlot.PenultimatePastureAgeGpId = @PenultimatePastureAgeGpId
                                                , PV.FertiPlot.CityId = @CityId
                                                , PV.FertiPlot.PreviousYieldUnitId = @PreviousYieldUnitId
                                                , PV.FertiPlot.PenultimateYieldUnitId = @PenultimateYieldUnitId
                                                , PV.FertiPlot.PenultimateResiduesId = @PenultimateResiduesId
                                                , PV.FertiPlot.SoilKindId = @SoilKindId
                                                , PV.FertiPlot.PreviousCropId = @PreviousCropId
                                                , PV.FertiPlot.PenultimateCropId = @PenultimateCropId
                                                , PV.FertiPlot.UndersownCropId = @UndersownCropId
                                                , PV.FertiPlot.SoilDepth = @SoilDepth
                                                , PV.FertiPlot.LittleStoneContent = @LittleStoneContent
                                                , PV.FertiPlot.IsIrrigated = @IsIrrigated
                                                , PV.FertiPlot.IrrigationQuantity = @IrrigationQuantity
                                                , PV.FertiPlot.IrrigationConcentrationNO3 = @IrrigationConcentrationNO3
                                                , PV.FertiPlot.IrrigationConcentrationP2O5 = @IrrigationConcentrationP2O5
                                                , PV.FertiPlot.IsChecked = @IsChecked
                                                , PV.FertiPlot.UndersownCropSowingDate = @UndersownCropSowingDate
                                                , PV.FertiPlot.UndersownCropDestructionDate = @UndersownCropDestructionDate
                                                , PV.FertiPlot.ObjectiveYield = @ObjectiveYield
                                                , PV.FertiPlot.TheoricYield = @TheoricYield
                                                , PV.FertiPlot.VarietyId = @VarietyId
                                                , PV.FertiPlot.HarvestingDate = @HarvestingDate
                                                , PV.FertiPlot.NBalanceStartingDate = @NBalanceStartingDate
                                                , PV.FertiPlot.HaulmStrippingDate = @HaulmStrippingDate
                                                , PV.FertiPlot.NBalanceStartDensity = @NBalanceStartDensity
                                                , PV.FertiPlot.NAbsorbedCereals = @NAbsorbedCereals
                                                , PV.FertiPlot.NAbsorbedLin = @NAbsorbedLin
                                                , PV.FertiPlot.NAbsorbedCanola = @NAbsorbedCanola
                                                , PV.FertiPlot.CanolaFreshWeightBegWinter = @CanolaFreshWeightBegWinter
                                                , PV.FertiPlot.CanolaFreshWeightEndWinter = @CanolaFreshWeightEndWinter
                                                , PV.FertiPlot.PreviousYield = @PreviousYield
                                                , PV.FertiPlot.PenultimateYield = @PenultimateYield
                                                , PV.FertiPlot.SowingDate = @SowingDate
                                                , PV.FertiPlot.DestructionDate = @DestructionDate
                                                , PV.FertiPlot.PreviousDestructionDate = @PreviousDestructionDate
                                                , PV.FertiPlot.PenultimateDestructionDate = @PenultimateDestructionDate
                                                , PV.FertiPlot.MeadowDestrSince10Years = @MeadowDestrSince10Years
                                                , PV.FertiPlot.ClayContent = @ClayContent
                                                , PV.FertiPlot.TotalCaCO3Content = @TotalCaCO3Content
                                                , PV.FertiPlot.OrganicMatter = @OrganicMatter
                                                , PV.FertiPlot.TotalCarbon = @TotalCarbon
                                                , PV.FertiPlot.CNRatio = @CNRatio
                                                , PV.FertiPlot.IsWheatOnWheat = @IsWheatOnWheat
                                                , PV.FertiPlot.PenultimateIrrigationIntakes = @PenultimateIrrigationIntakes
                                                , PV.FertiPlot.PreviousIrrigationIntakes = @PreviousIrrigationIntakes
                                                , PV.FertiPlot.NextUndersownCropSowingDate = @NextUndersownCropSowingDate
                                                , PV.FertiPlot.EndingAbsorbDate = @EndingAbsorbDate
                                                , PV.FertiPlot.PreviousYieldResidues = @PreviousYieldResidues
                                                , PV.FertiPlot.PenultimateYieldResidues = @PenultimateYieldResidues
                                                , PV.FertiPlot.PreviousRemainsAfterWinter = @PreviousRemainsAfterWinter
                                                , PV.FertiPlot.P2O5SoilContent = @P2O5SoilContent
                                                , PV.FertiPlot.K2OSoilContent = @K2OSoilContent
                                                , PV.FertiPlot.MgOSoilContent = @MgOSoilContent
                                                , PV.FertiPlot.ObjectiveYieldDistribRate1 = @ObjectiveYieldDistribRate1
                                                , PV.FertiPlot.ObjectiveYieldDistribRate2 = @ObjectiveYieldDistribRate2
                                                , PV.FertiPlot.ObjectiveYieldDistribRate3 = @ObjectiveYieldDistribRate3
                                                , PV.FertiPlot.LivestockUnitDaysFarmingMode = @LivestockUnitDaysFarmingMode
                                                , PV.FertiPlot.LivestockUnitFarmingMode = @LivestockUnitFarmingMode
                                                , PV.FertiPlot.MeadowDaysFarmingMode = @MeadowDaysFarmingMode
                                                , PV.FertiPlot.PreviousResiduesId = @PreviousResiduesId
                                                , PV.FertiPlot.CropSystemId = @CropSystemId
                                                , PV.FertiPlot.CEC = @CEC
                                                , PV.FertiPlot.H2OpH = @H2OpH
                                                , PV.FertiPlot.FineSilt = @FineSilt
                                                , PV.FertiPlot.CoarseSilt = @CoarseSilt
                                                , PV.FertiPlot.FineSand = @FineSand
                                                , PV.FertiPlot.CoarseSand = @CoarseSand
                                                , PV.FertiPlot.MeadowFarmingMode1Id = @MeadowFarmingMode1Id
                                                , PV.FertiPlot.MeadowFarmingMode2Id = @MeadowFarmingMode2Id
                                                , PV.FertiPlot.MeadowFarmingMode3Id = @MeadowFarmingMode3Id
                                                , PV.FertiPlot.PrevNBalanceStartingDate = @PrevNBalanceStartingDate
                                                , PV.FertiPlot.PreviousUndersownCropId = @PreviousUndersownCropId
                                                , PV.FertiPlot.PrevUndersownCropDestructDate = @PrevUndersownCropDestructDate
                                                , PV.FertiPlot.RaisingDate = @RaisingDate
                                                , PV.FertiPlot.UsefulTank = @UsefulTank
                                                , PV.FertiPlot.LastModificationDate = @LastModificationDate
                                                , PV.FertiPlot.FertiPlotOADId = @FertiPlotOADId
                                                , PV.FertiPlot.IsFrostRivenPulseCropAsso = @IsFrostRivenPulseCropAsso
                                                , PV.FertiPlot.PluvioDataSourceKindId = @PluvioDataSourceKindId
                                                , PV.FertiPlot.PluvioAugust = @PluvioAugust
                                                , PV.FertiPlot.PluvioSeptember = @PluvioSeptember
                                                , PV.FertiPlot.PluvioOctober = @PluvioOctober
                                                , PV.FertiPlot.PluvioNovember = @PluvioNovember
                                                , PV.FertiPlot.PluvioDecember = @PluvioDecember
                                                , PV.FertiPlot.PluvioJanuary = @PluvioJanuary
                                                , PV.FertiPlot.PluvioFebruary = @PluvioFebruary
                                                , PV.FertiPlot.PluvioMarch = @PluvioMarch
                                                , PV.FertiPlot.PluvioApril = @PluvioApril
                                                , PV.FertiPlot.PluvioMay = @PluvioMay
                                                , PV.FertiPlot.PluvioJune = @PluvioJune
                                                , PV.FertiPlot.PluvioJuly = @PluvioJuly
                                                , PV.FertiPlot.PluvioYear = @PluvioYear
                                                , PV.FertiPlot.SamplingDepth = @SamplingDepth
                                                , PV.FertiPlot.NextCropId = @NextCropId
                                                , PV.FertiPlot.PostNextCropId = @PostNextCropId
                                                , PV.FertiPlot.Comment = @Comment
                                                , PV.FertiPlot.HasPreviousSulfurIntakes = @HasPreviousSulfurIntakes
                                                , PV.FertiPlot.PreviousHarvestingDate = @PreviousHarvestingDate
                                                , PV.FertiPlot.UseMinValueDose = @UseMinValueDose
                                                , PV.FertiPlot.IsDrained = @IsDrained
                                                , PV.FertiPlot.ResidueYieldUnitId = @ResidueYieldUnitId
                                                , PV.FertiPlot.ResidueYield = @ResidueYield
                                                , PV.FertiPlot.IsExportedGrapeStalks = @IsExportedGrapeStalks                                                
                                                WHERE PV.FertiPlot.DomainId = @DomainId
                                                AND PV.FertiPlot.Id = @Id;
                                                ";

                    // Only SqlException is caught here. Any other exception passes through the
                    // finally block and out of the using block, so the scope is disposed without
                    // Complete.
                    try
                    {
                        // addingFertiPlots holds the records to insert and shrinks during the farm
                        // check. updatingFertiPlots holds the records actually updated and is
                        // later passed to two Process steps.
                        FertiPlotCollection addingFertiPlots = new FertiPlotCollection();
                        FertiPlotCollection updatingFertiPlots = new FertiPlotCollection();

                        // Checks which of the incoming Ids are already in PV.FertiPlot.Id. For
                        // example, with inputs A, B and C where only A is stored, existingIds is
                        // [A]: A is updated, and B and C are inserted. The DomainId is not part of
                        // this check.
                        List<Guid> existingIds = new CommonRuleService().GetExistingIds(fertiPlots.Select(item => item.Id).ToList(), "PV.FertiPlot", "Id", connectLocal, businessResult);

                        // A record whose Id appears twice in the input is added here twice.
                        // DeleteDuplicateFertiPlots then runs on this list before the inserts.
                        addingFertiPlots.AddRange(fertiPlots.Where(item => !existingIds.Contains(item.Id)));

                        // Runs before both write loops, for every record that carries an
                        // OADDescription, whether new or existing. Through the out argument it
                        // sets fertiPlot, so an exception raised here is analyzed against whatever
                        // record it assigned.
                        AddOrUpdateAllOADDescription(fertiPlots.Where(item => item.OADDescription != null), connectLocal, out fertiPlot);

                        // One command is reused for every update. SetFertiPlotParameters is called
                        // before each execution so the parameters carry that row's values.
                        using (SqlCommand cmdUpdate = connectLocal.CreateSqlCommand(currentLevelQueryUpdate))
                        {
                            // The sync context is attached once per command, before any parameters
                            // are set. The insert command gets its own call below.
                            SyncSqlQueryService.UseContextInQuery(SyncConcept, cmdUpdate);

                            // Updates run before the plot and farm check, so existing records are
                            // never dropped by it. Their FarmId is also not written, because of
                            // the SET list. Contains on the list is a linear scan for each record.
                            foreach (FertiPlot item in fertiPlots.Where(item => existingIds.Contains(item.Id)))
                            {
                                // Set before the command runs, so a SqlException from this row is
                                // analyzed against this record.
                                fertiPlot = item;
                                // Fills every parameter named in the UPDATE from the record, with
                                // the unit conversions supplied. The command text needs all of
                                // them set.
                                SetFertiPlotParameters(item, unitConversions, cmdUpdate);
                                cmdUpdate.ExecuteNonQuery();
                                // A record is added only after its update returns. If
                                // ExecuteNonQuery throws, the record is left out and control jumps
                                // to the catch.
                                updatingFertiPlots.Add(item);
                            }
                        }

                        // Skips the plot lookup when there is nothing to insert, which also avoids
                        // sending an empty table parameter.
                        if (addingFertiPlots.Any())
                        {
                            // Reads the owning farm of each plot referenced by a new record. The
                            // ids are sent as a table-valued parameter, so the query text stays
                            // the same whatever the count.
                            string plotQuery = @"
SELECT P.Id, P.FarmId
FROM PV.Plot P 
WHERE P.Id IN (SELECT Id FROM @PlotIds)";
                            using (SqlCommand cmd = connectLocal.CreateSqlCommand(plotQuery))
                            {
                                // One Guid is sent per new record, so a plot shared by several
                                // records is sent several times. The IN subquery still returns
                                // each matching PV.Plot row once. A plot id with no row in PV.Plot
                                // returns nothing, so its records skip the farm comparison and
                                // stay in the insert list.
                                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", addingFertiPlots.Select(fp => fp.FertiPlotDescription.PlotId)));
                                using (SqlDataReader reader = cmd.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        // Both columns are read by name through the helper, so the
                                        // order of the SELECT columns does not matter.
                                        Guid plotId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                        Guid farmId = SqlQueryService.GetGuidFromDataReader(reader, "FarmId");

                                        // The returned plot id is always one of the ids sent. When
                                        // several new records share one plot, each of them is
                                        // compared for that row.
                                        foreach (FertiPlot fp in addingFertiPlots.Where(p => p.FertiPlotDescription.PlotId == plotId).ToList())
                                        {
                                            // The ToList copy above lets records be removed inside
                                            // this loop without changing the collection being
                                            // enumerated. For example, if a new record says plot P
                                            // on farm F1, but PV.Plot lists P under farm F2, that
                                            // record is removed. No message is added to
                                            // businessResult.
                                            if (fp.FertiPlotDescription.FarmId != farmId)
                                            {
                                                // The record is never inserted, and because it also
                                                // leaves the insert list before
                                                // DeleteDuplicateFertiPlots, that step does not see
                                                // it either.
                                                addingFertiPlots.Remove(fp);
                                                // Removing the record from the caller's collection
                                                // means the Process steps below skip it, and the
                                                // caller sees it gone after the call returns.
                                                fertiPlots.Remove(fp);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Runs on the filtered insert list only, after the updates have already
                        // run. Like every later step, it goes through ContinueIfSuccess on the
                        // shared result.
                        businessResult.ContinueIfSuccess(() => DeleteDuplicateFertiPlots(addingFertiPlots, connectLocal));

                        // Inserts run only while the result is still a success. If it is not, the
                        // updates above have already executed, but they are rolled back with the
                        // scope, because Complete is then not called.
                        if (businessResult.IsSuccess)
                        {
                            using (SqlCommand cmdAdd = connectLocal.CreateSqlCommand(currentLevelQueryAdd))
                            {
                                // The insert command needs the same sync context as the update
                                // command, so it is attached again on this command.
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, cmdAdd);

                                // Traces duplicates again, after the farm check and the duplicate
                                // deletion, so the trace shows the list that is really inserted.
                                AddTraceToDuplicateFertiPlot(addingFertiPlots, "PV.FertiDalService.SaveFertiPlots - addingFertiPlots");

                                // Unlike the update loop, nothing records which inserts succeeded.
                                // A SqlException partway through leaves earlier rows written in
                                // the scope, and they are rolled back only if the analysis leaves
                                // a failure in businessResult.
                                foreach (FertiPlot item in addingFertiPlots)
                                {
                                    fertiPlot = item;
                                    // Fills every parameter named in the INSERT from the record,
                                    // with the same unit conversions map as the updates.
                                    SetFertiPlotParameters(item, unitConversions, cmdAdd);
                                    cmdAdd.ExecuteNonQuery();
                                }
                            }
                        }

                        // From here on, each step receives fertiPlots, which holds both updated
                        // and inserted records, minus the ones removed in the farm check. The
                        // steps run in this order, each through ContinueIfSuccess on the one
                        // shared result.
                        businessResult.ContinueIfSuccess(() => ProcessFertiPlotCrop(fertiPlots, connectLocal));

                        // This step and the next also receive updatingFertiPlots, so they can tell
                        // which records were updated rather than inserted.
                        businessResult.ContinueIfSuccess(() => ProcessFertiListData(fertiPlots, updatingFertiPlots, connectLocal));

                        // Gets the same two lists as the step above: all saved records, plus the
                        // subset that was updated.
                        businessResult.ContinueIfSuccess(() => ProcessPreviousOrganicIntake(fertiPlots, updatingFertiPlots, connectLocal));

                        // Gets the full saved list and the shared connection, so its writes fall
                        // inside the same transaction scope.
                        businessResult.ContinueIfSuccess(() => ProcessFertiPlotResult(fertiPlots, connectLocal));

                        // Gets only the full saved list and the shared connection. Unlike the two
                        // steps above, it cannot tell updated records from inserted ones.
                        businessResult.ContinueIfSuccess(() => ProcessFertiPlotDescription(fertiPlots, connectLocal));

                        // Again gets only the full list and the connection, inside the same
                        // transaction scope.
                        businessResult.ContinueIfSuccess(() => ProcessFertiPlotPreviousInputDescription(fertiPlots, connectLocal));

                        // Like the steps before it, runs on every record still in fertiPlots.
                        businessResult.ContinueIfSuccess(() => ProcessFertiPlotRemains(fertiPlots, connectLocal));

                        // The last step of the chain, run on the same full list.
                        businessResult.ContinueIfSuccess(() => ProcessFertiPlotLog(fertiPlots, connectLocal));
                    }
                    catch (SqlException ex)
                    {
                        // Uses the overload that receives a record when one is being tracked, and
                        // the other overload otherwise. The exception is not rethrown, so whether
                        // the scope completes depends on what Analyze leaves in businessResult.
                        if (fertiPlot != null)
                            new Engine.Fertilizing.SqlDataExceptionHandlerFertiPlot().Analyze(ex, fertiPlot, businessResult);
                        else
                            new Engine.Fertilizing.SqlDataExceptionHandlerFertiPlot().Analyze(ex, businessResult);
                    }
                }
                finally
                {
                    // Runs whether the writes succeeded, threw a SqlException, or threw anything
                    // else. DisposeConnectLocal receives both the local connection and the
                    // caller's, and the local one can still be null here.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }

                // Called outside the try, so it is reached only when no exception escaped. If
                // Complete is skipped, disposing the scope abandons every update, delete, insert
                // and Process step write made inside it.
                if (businessResult.IsSuccess)
                    scope.Complete();
            }
        }
    }
}
