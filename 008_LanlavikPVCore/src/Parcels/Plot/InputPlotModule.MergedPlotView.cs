/*
 * Fills in a plot view that stands for several plots being merged into one, working from the
 * source plot views. UpdatePlotView opens edit mode on the target and its sub-objects, then sets
 * each description field. A value shared by all sources is copied, a differing one is cleared, a
 * few come from the source with the largest surface, and free-text comments are joined. It then
 * delegates the other sections to further merge helpers, gathers the business results some of them
 * return, and hands the combined result to ThrowBusinessResult at the end. The two static helpers
 * below handle the Cuaderno and Mileos sub-objects and do nothing when the target lacks them.
 */
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.Rights;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Mileos;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class InputPlotModule : PVModule<PV.Common.Parcels.Plot.Plot, PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, PV.Common.Parcels.Plot.Plot, PlotView>
    {
        /// <summary>
        /// plotViews must contain at least one view, because First() throws on an empty sequence.
        /// It is enumerated many times, so a lazy query would be re-evaluated on each pass.
        /// </summary>
        private void UpdatePlotView(PlotView mergePlot, IEnumerable<PlotView> plotViews)
        {
            BusinessResult result = new BusinessResult();
            PlotView first = plotViews.First();
            mergePlot.BeginEdit();
            mergePlot.PlotDescription.BeginEdit();
            mergePlot.PlotSurfaces.BeginEdit();
            mergePlot.PlotCrop.BeginEdit();
            mergePlot.PlotCrop.BeginEdit();
            // Picks the first view whose surface equals the largest surface. On a tie the earliest
            // wins: surfaces 2.5, 4, 4 select the second view. This view later supplies the name,
            // drainage, PER, Cuaderno and ZNT values.
            PlotView biggestPlot = plotViews.First(plotView => plotView.PlotSurfaces.Surface == plotViews.Select(view => view.PlotSurfaces.Surface).Max());
            // The plot kind is taken from the first view, not the biggest one, and the check just
            // below reads the kind set here.
            mergePlot.PlotCrop.PVPlotKindId = first.PlotCrop.PVPlotKindId;
            // Name and IsDrained are copied from the biggest plot only for Field, Forest and
            // Spinney kinds. For any other kind the target keeps the values it already had.
            if (mergePlot.PlotCrop.PVPlotKind == PVPlotKinds.Field || mergePlot.PlotCrop.PVPlotKind == PVPlotKinds.Forest
                || mergePlot.PlotCrop.PVPlotKind == PVPlotKinds.Spinney)
            {
                mergePlot.PlotDescription.Name = biggestPlot.PlotDescription.Name;
                mergePlot.PlotDescription.IsDrained = biggestPlot.PlotDescription.IsDrained;
            }
            // When the sources belong to different farms, the merged plot falls back to the
            // default farm from the plot filter settings.
            if (plotViews.Any(plotView => plotView.PlotDescription.FarmId != plotViews.First().PlotDescription.FarmId))
            {
                mergePlot.PlotDescription.FarmId = DefaultFilterSettingsHelper.GetDefaultFarmId(PlotFilter.DefaultFilterSettings);
            }
            else
            {
                mergePlot.PlotDescription.FarmId = first.PlotDescription.FarmId;
            }

            // Blooming date is set only when AllEqual holds over the sources. Otherwise the target
            // keeps its current value, unlike the fields below, which are cleared on a mismatch.
            if (plotViews.Select(item => item.PlotDescription.BloomingDate).AllEqual())
            {
                mergePlot.PlotDescription.BloomingDate = first.PlotDescription.BloomingDate;
            }
            // The city is resolved after the farm on purpose. On a city mismatch it is derived
            // from the merged farm, which may be the default farm chosen above. With no farm it
            // becomes an empty string.
            if (plotViews.Any(plotView => plotView.PlotDescription.CityId != first.PlotDescription.CityId))
            {
                if (!mergePlot.PlotDescription.FarmId.IsNullOrEmpty())
                {
                    if (!mergePlot.PlotDescription.FarmId.IsNullOrEmpty())
                    {
                        mergePlot.PlotDescription.CityId = GetCityId(mergePlot.PlotDescription.FarmId, string.Empty);
                    }
                    if (result.HasViolations())
                    {
                        ThrowBusinessResult(result);
                    }
                }
                else
                {
                    mergePlot.PlotDescription.CityId = string.Empty;
                }
            }
            else
            {
                mergePlot.PlotDescription.CityId = first.PlotDescription.CityId;
            }
            // The same pattern repeats for most identifiers from here on: keep the shared value,
            // or null when any source differs.
            if (plotViews.Any(plotView => plotView.PlotDescription.IsletId != first.PlotDescription.IsletId))
            {
                mergePlot.PlotDescription.IsletId = null;
            }
            else
            {
                mergePlot.PlotDescription.IsletId = first.PlotDescription.IsletId;
            }
            // Block number is handled only when function "237" has a right type other than
            // Unchecked. Otherwise the target's block number is left untouched.
            if (FunctionManager.Instance.GetFunction("237").RightType != RightType.Unchecked)
            {
                if (plotViews.Any(plotView => plotView.PlotDescription.BlockNumber != first.PlotDescription.BlockNumber))
                {
                    mergePlot.PlotDescription.BlockNumber = null;
                }
                else
                {
                    mergePlot.PlotDescription.BlockNumber = first.PlotDescription.BlockNumber;
                }
            }

            // Non-empty comments are joined in source order with CRLF, and null or empty ones are
            // skipped. For example "a" and "b" give "a\r\nb", which is 4 characters. If no source
            // has a comment, the result is null rather than an empty string.
            if (plotViews.Any(plotView => !plotView.PlotDescription.Comment.IsNullOrEmpty()))
            {
                mergePlot.PlotDescription.Comment = string.Join("\r\n", (from plotView in plotViews
                                                                         select plotView.PlotDescription.Comment into comment
                                                                         where !comment.IsNullOrEmpty()
                                                                         select comment).ToArray());
                // The joined text is cut to its first 500 characters, which can split a line or a
                // CRLF pair.
                if (mergePlot.PlotDescription.Comment.Length > 500)
                {
                    mergePlot.PlotDescription.Comment = mergePlot.PlotDescription.Comment.Substring(0, 500);
                }
            }
            else
            {
                mergePlot.PlotDescription.Comment = null;
            }

            // Fertilizer diary comments follow the same join, truncate-to-500 and null-when-none
            // rule as the general comment.
            if (plotViews.Any(plotView => !plotView.PlotDescription.FertilizerDiaryComment.IsNullOrEmpty()))
            {
                mergePlot.PlotDescription.FertilizerDiaryComment = string.Join("\r\n", (from plotView in plotViews
                                                                                        select plotView.PlotDescription.FertilizerDiaryComment into fertilizerDiaryComment
                                                                                        where !fertilizerDiaryComment.IsNullOrEmpty()
                                                                                        select fertilizerDiaryComment).ToArray());
                if (mergePlot.PlotDescription.FertilizerDiaryComment.Length > 500)
                {
                    mergePlot.PlotDescription.FertilizerDiaryComment = mergePlot.PlotDescription.FertilizerDiaryComment.Substring(0, 500);
                }
            }
            else
            {
                mergePlot.PlotDescription.FertilizerDiaryComment = null;
            }

            // Phyto diary comments follow the same rule.
            if (plotViews.Any(plotView => !plotView.PlotDescription.PhytoDiaryComment.IsNullOrEmpty()))
            {
                mergePlot.PlotDescription.PhytoDiaryComment = string.Join("\r\n", (from plotView in plotViews
                                                                               select plotView.PlotDescription.PhytoDiaryComment into phytoDiaryComment
                                                                               where !phytoDiaryComment.IsNullOrEmpty()
                                                                               select phytoDiaryComment).ToArray());
                if (mergePlot.PlotDescription.PhytoDiaryComment.Length > 500)
                {
                    mergePlot.PlotDescription.PhytoDiaryComment = mergePlot.PlotDescription.PhytoDiaryComment.Substring(0, 500);
                }
            }
            else
            {
                mergePlot.PlotDescription.PhytoDiaryComment = null;
            }

            if (plotViews.Any(plotView => plotView.PlotDescription.SoilKindId != first.PlotDescription.SoilKindId))
            {
                mergePlot.PlotDescription.SoilKindId = null;
            }
            else
            {
                mergePlot.PlotDescription.SoilKindId = first.PlotDescription.SoilKindId;
            }

            if (plotViews.Any(plotView => plotView.PlotDescription.SoilAnalysisId != first.PlotDescription.SoilAnalysisId))
            {
                mergePlot.PlotDescription.SoilAnalysisId = null;
            }
            else
            {
                mergePlot.PlotDescription.SoilAnalysisId = first.PlotDescription.SoilAnalysisId;
            }

            if (plotViews.Any(plotView => plotView.PlotDescription.OADFertilizingId != first.PlotDescription.OADFertilizingId))
            {
                mergePlot.PlotDescription.OADFertilizingId = null;
            }
            else
            {
                mergePlot.PlotDescription.OADFertilizingId = first.PlotDescription.OADFertilizingId;
            }

            // Compared with !=, so two null dates count as equal and a null next to a set date
            // counts as a difference.
            if (plotViews.Any(plotView => plotView.PlotDescription.RemainsAnalysisDate != first.PlotDescription.RemainsAnalysisDate))
            {
                mergePlot.PlotDescription.RemainsAnalysisDate = null;
            }
            else
            {
                mergePlot.PlotDescription.RemainsAnalysisDate = first.PlotDescription.RemainsAnalysisDate;
            }

            if (plotViews.Any(plotView => plotView.PlotDescription.CorrectedRemains != first.PlotDescription.CorrectedRemains))
            {
                mergePlot.PlotDescription.CorrectedRemains = null;
            }
            else
            {
                mergePlot.PlotDescription.CorrectedRemains = first.PlotDescription.CorrectedRemains;
            }

            // The lists are compared with Compare against the first view's list. On any mismatch
            // the target gets a fresh empty list; otherwise it is given the first view's list
            // reference.
            if (plotViews.Any(plotView => !plotView.PlotDescription.OADPhytoKindIds.Compare(first.PlotDescription.OADPhytoKindIds)))
            {
                mergePlot.PlotDescription.OADPhytoKindIds = new List<int>();
            }
            else
            {
                mergePlot.PlotDescription.OADPhytoKindIds = first.PlotDescription.OADPhytoKindIds;
            }

            // The static Equals tolerates null on either side, so plots with no group still match
            // each other.
            if (plotViews.Any(plotView => !Equals(plotView.PlotDescription.PlotsGroup, first.PlotDescription.PlotsGroup)))
            {
                mergePlot.PlotDescription.PlotsGroup = null;
            }
            else
            {
                mergePlot.PlotDescription.PlotsGroup = first.PlotDescription.PlotsGroup;
            }

            // Only the first view decides the trace flag, and this code can set it to true but
            // never to false.
            if (first.IsTrace)
            {
                mergePlot.IsTrace = true;
            }
            // Remaining sections are filled by the helpers below, in this fixed order. Three of
            // them, biggestPlot, mergePlot and first, are passed as the reference source where the
            // helper needs one.
            UpdateMergeMainAndSecondaryPlotView(mergePlot, plotViews, biggestPlot);
            UpdateMergedPlotPERView(mergePlot, biggestPlot);
            UpdateMergedPlotCropView(mergePlot, plotViews, first);
            UpdateMergedPlotSurfacesView(mergePlot, plotViews);
            // The ZNT reductions are assigned after UpdateMergedPlotSurfacesView, so the biggest
            // plot's values are the ones kept even if that helper sets them too.
            mergePlot.PlotSurfaces.ZntReductionAqua = biggestPlot.PlotSurfaces.ZntReductionAqua;
            mergePlot.PlotSurfaces.ZntReductionResident = biggestPlot.PlotSurfaces.ZntReductionResident;
            UpdateMergePlotSpecification(mergePlot, plotViews);
            // Only the history, cadastral and grape helpers return business results, and each is
            // merged into result so all violations surface together.
            BusinessResult historyResult = UpdateMergedPlotHistoryView(mergePlot, plotViews, first);
            result.Merge(historyResult);
            BusinessResult cplotResult = UpdateMergedCadastralPlotsView(mergePlot, plotViews);
            result.Merge(cplotResult);
            UpdateMergedPlotPACView(mergePlot, plotViews, first);
            BusinessResult grapesResult = UpdateMergedPlantedGrapesView(mergePlot, plotViews);
            result.Merge(grapesResult);
            MergeManureDeposit(mergePlot, plotViews);
            UpdateMergePlotMileosView(mergePlot, plotViews);
            UpdateMergeDataCharacteristicsView(mergePlot, plotViews);
            UpdateMergeCuadernoPlotView(mergePlot, biggestPlot);
            UpdateMergeTracabilityValidation(mergePlot);

            // The null check runs first so that GroupBy never dereferences a missing
            // PlotPtAnalysis. The leaf analysis is kept only when every source has an analysis and
            // they all share one id, meaning exactly one group.
            if (!plotViews.Any(item => item.PlotPtAnalysis == null) && plotViews.GroupBy(item => item.PlotPtAnalysis.LeafAnalysisId).Count() == 1)
            {
                mergePlot.PlotPtAnalysis.BeginEdit();
                mergePlot.PlotPtAnalysis.LeafAnalysisId = first.PlotPtAnalysis.LeafAnalysisId;
            }
            else
            {
                mergePlot.PlotPtAnalysis.LeafAnalysisId = null;
            }
            // Same rule for the irrigation water analysis id: any missing analysis or differing id
            // clears it on the target.
            if (!plotViews.Any(item => item.PlotPtAnalysis == null) && plotViews.GroupBy(item => item.PlotPtAnalysis.IrrigationWaterAnalysisId).Count() == 1)
            {
                mergePlot.PlotPtAnalysis.BeginEdit();
                mergePlot.PlotPtAnalysis.IrrigationWaterAnalysisId = first.PlotPtAnalysis.IrrigationWaterAnalysisId;
            }
            else
            {
                mergePlot.PlotPtAnalysis.IrrigationWaterAnalysisId = null;
            }
            // This is the last step, after every field and helper has run, so the merged view is
            // fully populated before the collected result is passed on.
            ThrowBusinessResult(result);
        }

        /// <summary>
        /// Copies the Cuaderno activity detail, management flag, crop kind and cover kinds from the
        /// biggest plot. This happens only when the target has a CuadernoPlot and its plot kind is
        /// Field; other kinds keep their own values. biggestPlot is expected to carry a
        /// CuadernoPlot in that case.
        /// </summary>
        internal static void UpdateMergeCuadernoPlotView(PlotView mergePlot, PlotView biggestPlot)
        {
            if (mergePlot.CuadernoPlot == null)
            {
                return;
            }

            if (mergePlot.PlotCrop.PVPlotKind == PVPlotKinds.Field)
            {
                mergePlot.CuadernoPlot.BeginEdit();
                mergePlot.CuadernoPlot.AgriculturalActivityDetailId = biggestPlot.CuadernoPlot.AgriculturalActivityDetailId;
                mergePlot.CuadernoPlot.SustainableManagement = biggestPlot.CuadernoPlot.SustainableManagement;
                mergePlot.CuadernoPlot.CuadernoCropKind = biggestPlot.CuadernoPlot.CuadernoCropKind;
                mergePlot.CuadernoPlot.CoverKindIds = biggestPlot.CuadernoPlot.CoverKindIds;
            }
        }

        /// <summary>
        /// Each Mileos date, station and technician field takes the value from
        /// AllSameValueOrDefault over the sources. Every source's PlotMileos is read, so they are
        /// expected to be present whenever the target has one.
        /// </summary>
        internal static void UpdateMergePlotMileosView(PlotView mergePlot, IEnumerable<PlotView> plotViews)
        {
            if (mergePlot.PlotMileos == null)
            {
                return;
            }

            mergePlot.PlotMileos.BeginEdit();
            mergePlot.PlotMileos.Raising30PercentDate = plotViews.Select(item => item.PlotMileos.Raising30PercentDate).AllSameValueOrDefault();
            mergePlot.PlotMileos.ActiveGrowthDate = plotViews.Select(item => item.PlotMileos.ActiveGrowthDate).AllSameValueOrDefault();
            mergePlot.PlotMileos.HaulmSenescenceDate = plotViews.Select(item => item.PlotMileos.HaulmSenescenceDate).AllSameValueOrDefault();
            mergePlot.PlotMileos.HaulmStrippingDate = plotViews.Select(item => item.PlotMileos.HaulmStrippingDate).AllSameValueOrDefault();
            mergePlot.PlotMileos.StabilizedGrowthDate = plotViews.Select(item => item.PlotMileos.StabilizedGrowthDate).AllSameValueOrDefault();

            mergePlot.PlotMileos.StationConstructorCode = plotViews.Select(item => item.PlotMileos.StationConstructorCode).AllSameValueOrDefault();
            mergePlot.PlotMileos.WeatherStationConstructor = plotViews.Select(item => item.PlotMileos.WeatherStationConstructor).AllSameValueOrDefault();
            mergePlot.PlotMileos.ObservationDate = plotViews.Select(item => item.PlotMileos.ObservationDate).AllSameValueOrDefault();
            mergePlot.PlotMileos.MileosTechnicianId = plotViews.Select(item => item.PlotMileos.MileosTechnicianId).AllSameValueOrDefault();
        }
    }
}
