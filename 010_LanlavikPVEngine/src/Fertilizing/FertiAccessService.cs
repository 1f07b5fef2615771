/*
 * Builds fertilization ceiling summaries and dose comparisons for plots by chaining data-access
 * loads into BusinessResult objects. LoadFertiCeilingSummaries loads the ceilings of the requested
 * plots and adds the other plots that share their average-mode ceilings. It then loads foreseen
 * intake doses and plot infos for that wider set and builds per-plot summaries. Average ceilings
 * get a surface-weighted dose over the sharing plots, while total ceilings use the plot's own
 * doses. Each load is merged into the outgoing result, and the method returns early once that
 * result stops being successful. LoadIntakeDoseComparisons pairs doses before intake with realized
 * doses per plot, and LoadCropComparaisons forwards its call to the data-access layer.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.Fertilizing.FertiCeiling;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;

namespace Lanlavik.PV.Engine.Fertilizing
{
    /// <summary>
    /// Interface des méthodes liées à l'accès aux  fertilisation
    /// </summary>
    public static class FertiAccessService
    {
        /// <summary>
        /// Load all ferticeiling summaries of a farm
        /// </summary>
        /// <param name="fertiCeilingParameters">Parameters of fertiCeiling</param>
        /// <returns>BusinessResult</returns>
        public static BusinessResult<Dictionary<Guid, FertiCeilingSummaryCollection>> LoadFertiCeilingSummaries(FertiCeilingParameters fertiCeilingParameters)
        {
            // Checks null Parameters
            ParameterHelper.CheckNullParameter(fertiCeilingParameters, "fertiCeilingParameters");

            // Holds the result of the pasture-return load. It stays null when no ceiling includes
            // pasture returns, and is still passed as it is to every AddPastureIntakeDose call.
            BusinessResult<decimal> br = null;
            // Returned on every path. Its Value is created up front, so an early exit yields an
            // empty or partly filled dictionary rather than a null one.
            BusinessResult<Dictionary<Guid, FertiCeilingSummaryCollection>> fertiCeilingSummaryBr = new BusinessResult<Dictionary<Guid, FertiCeilingSummaryCollection>>
            {
                Value = new Dictionary<Guid, FertiCeilingSummaryCollection>()
            };
            // Maps each average ceiling id to the plot ids it covers. It stays null when there are
            // no average ceilings or the harvest year lookup fails, which is why later reads check
            // it for null.
            BusinessResult<Dictionary<Guid, List<Guid>>> plotIdsBr = null;
            // Shared by every average and total ceiling iteration below and handed to each
            // AddPastureIntakeDose call. Plots listed here are filtered out before the next
            // average-ceiling pasture call.
            List<Guid> pastureCalculatedPlotIds = new List<Guid>();

            // A null or empty plot list returns a successful result with an empty dictionary,
            // before any data is loaded.
            if (fertiCeilingParameters.PlotIds.IsNullOrEmpty())
            {
                return fertiCeilingSummaryBr;
            }

            // Splits the ActionStatus flag value into the individual selected statuses. Both the
            // average and total paths sum doses per status.
            IEnumerable<ActionStatuses> actionStatuses = EnumHelperPV.GetAllSelectedItems<ActionStatuses>(fertiCeilingParameters.ActionStatus, false);

            // Every requested plot gets an entry even when no ceiling applies to it.
            // Dictionary.Add throws if PlotIds holds the same id twice.
            foreach (Guid plotId in fertiCeilingParameters.PlotIds)
            {
                fertiCeilingSummaryBr.Value.Add(plotId, new FertiCeilingSummaryCollection());
            }
            // Récupération des plafonds
            BusinessResult<Dictionary<Guid, FertiCeilingCollection>> fertiCeilingBr = FertiAccessDalService.LoadFertiCeilingsFromPlotIds(fertiCeilingParameters.PlotIds, null);
            // The ceiling load is merged first, so its failure ends the method before the ceilings
            // are read.
            fertiCeilingSummaryBr.Merge(fertiCeilingBr);
            if (!fertiCeilingSummaryBr.IsSuccess)
            {
                return fertiCeilingSummaryBr;
            }

            // Flattens the per-plot ceiling lists. Distinct collapses entries that compare equal,
            // so a ceiling shared by several plots is processed once per plot below, not once per
            // duplicate.
            FertiCeilingCollection allFerticeiling = new FertiCeilingCollection(fertiCeilingBr.Value.SelectMany(item => item.Value).Distinct());
            // Average-mode ceilings are evaluated over every plot bound to them, not only the
            // requested ones, hence the extra loads inside the following block.
            FertiCeilingCollection averageFertiCeilings = new FertiCeilingCollection(allFerticeiling
                .Where(item => item.FertiCeilingCalculModeId == EnumHelper.GetNumericValue(FertiCeilingCalculMode.Average)));

            // Si il y a des plafonds moyens
            if (averageFertiCeilings.Any())
            {
                // Harvest year and farm are resolved from the requested plots. They scope the
                // search for other plots bound to the same average ceilings.
                fertiCeilingSummaryBr.Merge(FertiAccessDalService.GetHarvestYearAndFarm(
                    fertiCeilingParameters.PlotIds,
                    null,
                    out Guid harvestYear,
                    out Guid farmId));
                if (fertiCeilingSummaryBr.IsSuccess)
                {
                    // Only runs when the harvest year and farm lookup succeeded, since harvestYear
                    // and farmId would otherwise be meaningless.
                    plotIdsBr = FertiAccessDalService.LoadFertiCeilingPlotIds(averageFertiCeilings.Select(item => item.Id).ToList(), true, harvestYear, farmId, null);
                    fertiCeilingSummaryBr.Merge(plotIdsBr);
                }
            }
            // Catches a failure from either the harvest year lookup or the plot id load above.
            if (!fertiCeilingSummaryBr.IsSuccess)
            {
                return fertiCeilingSummaryBr;
            }
            // The working set is the requested plots plus every plot sharing an average ceiling.
            // For example, requested {A} with ceiling C covering {A, B} gives {A, B}.
            List<Guid> plotIdsConcernedByFertiCeiling = new List<Guid>(fertiCeilingParameters.PlotIds);
            if (plotIdsBr?.Value != null)
            {
                plotIdsConcernedByFertiCeiling
                .AddRange(plotIdsBr.Value.SelectMany(item => item.Value));
            }
            // Duplicates are removed because a requested plot is usually also listed under its own
            // ceiling. Foreseen doses for all elements, organic and mineral, are then loaded for
            // this whole set.
            plotIdsConcernedByFertiCeiling = new List<Guid>(plotIdsConcernedByFertiCeiling.Distinct());
            // Load intake doses
            BusinessResult<Dictionary<Guid, IntakeDoseCollection>> plotsIntakeDosesBr = FertiAccessDalService.LoadIntakeDoses(plotIdsConcernedByFertiCeiling,
                new IntakeDoseParameters()
                {
                    ActionStatus = fertiCeilingParameters.ActionStatus,
                    FertiElements = FertiElements.All,
                    FertilizerKinds = FertilizerKinds.Organic | FertilizerKinds.Mineral,
                    IntakeDoseKinds = IntakeDoseKinds.Foreseen,
                }, null);
            fertiCeilingSummaryBr.Merge(plotsIntakeDosesBr);
            if (!fertiCeilingSummaryBr.IsSuccess)
            {
                return fertiCeilingSummaryBr;
            }

            // Plot infos supply the surface and crop id used below. A null Value also stops here,
            // even when the result is successful.
            BusinessResult<LookupPlotCollection> plotInfosBr = FertiAccessDalService.LoadPlotInfos(plotIdsConcernedByFertiCeiling, null);
            fertiCeilingSummaryBr.Merge(plotInfosBr);
            if (!fertiCeilingSummaryBr.IsSuccess || plotInfosBr.Value == null)
            {
                return fertiCeilingSummaryBr;
            }

            // Stays null when no ceiling includes pasture returns; it is passed on to
            // AddPastureIntakeDose either way.
            List<Guid> intakeDoseIds = null;
            // If pasture returns are included
            if (allFerticeiling.Any(item => item.IsPastureReturnIncluded == 1))
            {
                // Load Intake dose of return pastures
                br = FertiAccessDalService.LoadIncludingPastures(new HashSet<Guid>(plotIdsConcernedByFertiCeiling), out intakeDoseIds, null);
            }

            if (averageFertiCeilings.Any())
            {
                foreach (Guid plotId in fertiCeilingParameters.PlotIds)
                {
                    // Each average ceiling is only summarised for the plots whose own ceiling list
                    // holds its id.
                    foreach (FertiCeiling averageFertiCeiling in averageFertiCeilings)
                    {
                        // If the plot is concerned by this ceiling
                        if (fertiCeilingBr.Value[plotId].Any(item => item.Id == averageFertiCeiling.Id))
                        {
                            // The copy is the one trimmed of crop groups below.
                            // averageFertiCeiling is still used unchanged for the plot-id lookup
                            // and the pasture call.
                            FertiCeiling fertiCeiling = averageFertiCeiling.DeepCopy();

                            // Remove from fertiCeiling CropGroup if crop ids is not the group
                            if (fertiCeiling.IsCropCeiling == 1)
                            {
                                Guid? cropId = plotInfosBr.Value.First(item => item.PlotId == plotId).CropId;
                                // Keeps only the crop groups holding this plot's crop. Without a
                                // crop id, every group is removed, so plotIds ends up empty and
                                // the summary gets no doses.
                                fertiCeiling.FertiCeilingCropGroups.RemoveAll(item => cropId.IsNullOrEmpty() || !item.CropIds.Contains(cropId.Value));
                            }

                            List<Guid> plotIds;
                            // Sharing plots are only taken when the plot-id map was loaded and a
                            // crop group is left. Otherwise the empty list produces an empty dose
                            // collection.
                            if (plotIdsBr != null && fertiCeiling.FertiCeilingCropGroups.Any())
                            {
                                plotIds = new List<Guid>(plotIdsBr.Value[averageFertiCeiling.Id]);
                                // Si le plafond est par culture, on enleve les parcelles des cultures non retenues
                                if (fertiCeiling.IsCropCeiling == 1)
                                {
                                    // After trimming, group 0 holds the current plot's crop.
                                    // Sharing plots with another crop are dropped so the average
                                    // covers plots of that crop only.
                                    plotIds.RemoveAll(item => !fertiCeiling.FertiCeilingCropGroups[0].CropIds.Contains(plotInfosBr.Value.First(plot => plot.PlotId == item).CropId));
                                }
                            }
                            else
                            {
                                plotIds = new List<Guid>();
                            }
                            // Remove all plotIds that have already been calculated to be more efficient
                            List<Guid> pastureToCalculatedPlotIds = plotIds.Where(item => !pastureCalculatedPlotIds.Contains(item)).ToList();
                            // Only plots missing from pastureCalculatedPlotIds are passed, and
                            // that list goes along with them. The nitrogen organic pasture dose is
                            // added into plotsIntakeDosesBr before the averages are computed.
                            if (pastureToCalculatedPlotIds.Any())
                            {
                                // add pasture intakeDose
                                FertiAccessDalService.AddPastureIntakeDose(FertiElements.N, averageFertiCeiling, pastureToCalculatedPlotIds,
                                    plotsIntakeDosesBr, intakeDoseIds, fertiCeilingParameters.ActionStatus, FertilizerKinds.Organic, br, pastureCalculatedPlotIds);
                            }
                            // Stays empty when plotIds is empty, and is still added to the
                            // summary.
                            IntakeDoseCollection plotsIntakeDoses = new IntakeDoseCollection();
                            if (plotIds.Any())
                            {
                                // One averaged dose is produced for each element and fertilizer
                                // kind combination that the ceilings use.
                                foreach (FertiElements fertiElement in FertiAccessDalService.GetFertiCeilingElements())
                                {
                                    foreach (FertilizerKinds fertilizerKinds in FertiAccessDalService.GetFertiCeilingFertilizerKinds())
                                    {
                                        IntakeDose intakeDose = new IntakeDose()
                                        {
                                            ActionStatus = fertiCeilingParameters.ActionStatus,
                                            FertiElements = fertiElement,
                                            FertilizerKind = fertilizerKinds,
                                            IntakeDoseKind = IntakeDoseKinds.Foreseen,
                                        };
                                        // For each selected status, adds dose × surface over the
                                        // plots that hold a matching dose. Values from several
                                        // statuses accumulate in the same dose.
                                        foreach (ActionStatuses actionStatus in actionStatuses)
                                        {
                                            intakeDose.IntakeDoseValue += plotIds.Where(item => plotsIntakeDosesBr.Value.ContainsKey(item) && plotsIntakeDosesBr.Value[item].Any(plotIntakeDose => plotIntakeDose.ActionStatus == actionStatus && plotIntakeDose.FertiElements == fertiElement && plotIntakeDose.FertilizerKind == fertilizerKinds))
                                            .Sum(item => plotsIntakeDosesBr.Value[item].First(plotIntakeDose => plotIntakeDose.ActionStatus == actionStatus && plotIntakeDose.FertiElements == fertiElement && plotIntakeDose.FertilizerKind == fertilizerKinds).IntakeDoseValue * plotInfosBr.Value.First(plotInfo => plotInfo.PlotId == item).Surface);
                                        }
                                        // Divides by the surface of all plotIds, including plots
                                        // without a matching dose. For example, A (2 ha, 100) and
                                        // B (3 ha, 50) give (200 + 150) / 5 = 70, and if B had no
                                        // dose the result is 200 / 5 = 40.
                                        intakeDose.IntakeDoseValue /= plotIds.Sum(item => plotInfosBr.Value.First(plotInfo => plotInfo.PlotId == item).Surface);

                                        plotsIntakeDoses.Add(intakeDose);
                                    }
                                }
                            }
                            // Stores the trimmed ceiling copy with its averaged doses under the
                            // requested plot.
                            FertiAccessDalService.AddFertiCeilingSummary(fertiCeilingSummaryBr.Value, plotId, fertiCeiling, plotsIntakeDoses);
                        }
                    }
                }
            }
            // Total-mode ceilings use each plot's own doses, with no averaging across plots.
            FertiCeilingCollection totalFertiCeilings = new FertiCeilingCollection(allFerticeiling
                .Where(item => item.FertiCeilingCalculModeId == EnumHelper.GetNumericValue(FertiCeilingCalculMode.Total)));

            // If there are total ceilings
            if (totalFertiCeilings.Any())
            {
                foreach (Guid plotId in fertiCeilingParameters.PlotIds)
                {
                    foreach (FertiCeiling totalFertiCeiling in totalFertiCeilings)
                    {
                        // As for average ceilings, only ceilings attached to this plot are
                        // summarised.
                        if (fertiCeilingBr.Value[plotId].Any(item => item.Id == totalFertiCeiling.Id))
                        {
                            // Crop groups are trimmed on the copy exactly as in the average path.
                            FertiCeiling fertiCeiling = totalFertiCeiling.DeepCopy();
                            // If ceiling per crop, remove the crop groups that do not hold the plot's crop
                            if (fertiCeiling.IsCropCeiling == 1)
                            {
                                Guid? cropId = plotInfosBr.Value.First(item => item.PlotId == plotId).CropId;
                                fertiCeiling.FertiCeilingCropGroups.RemoveAll(item => cropId.IsNullOrEmpty() || !item.CropIds.Contains(cropId.Value));
                            }

                            // Adds the nitrogen organic pasture dose for this single plot, sharing
                            // the same pastureCalculatedPlotIds list with the average path.
                            FertiAccessDalService.AddPastureIntakeDose(FertiElements.N, totalFertiCeiling, new List<Guid>() { plotId },
                                plotsIntakeDosesBr, intakeDoseIds, fertiCeilingParameters.ActionStatus, FertilizerKinds.Organic, br, pastureCalculatedPlotIds);
                            IntakeDoseCollection plotsIntakeDoses;
                            // With several statuses selected, doses of each element and kind
                            // combination are summed across those statuses into one dose tagged
                            // with the combined flag. For example, 30 and 20 under two statuses
                            // give 50.
                            if (actionStatuses.Count() > 1)
                            {
                                plotsIntakeDoses = new IntakeDoseCollection();
                                // Create a sum of intaketreatment function of statuses
                                foreach (FertiElements fertiElement in FertiAccessDalService.GetFertiCeilingElements())
                                {
                                    foreach (FertilizerKinds fertilizerKind in FertiAccessDalService.GetFertiCeilingFertilizerKinds())
                                    {
                                        plotsIntakeDoses.Add(new IntakeDose()
                                        {
                                            ActionStatus = fertiCeilingParameters.ActionStatus,
                                            FertiElements = fertiElement,
                                            FertilizerKind = fertilizerKind,
                                            IntakeDoseKind = IntakeDoseKinds.Foreseen,
                                            IntakeDoseValue = plotsIntakeDosesBr.Value[plotId]
                                                .Where(item => item.FertiElements == fertiElement && item.FertilizerKind == fertilizerKind
                                                    && actionStatuses.Contains(item.ActionStatus)).Sum(item => item.IntakeDoseValue),
                                        });
                                    }
                                }
                            }
                            else
                            {
                                // With one status, the plot's own collection from
                                // plotsIntakeDosesBr is used directly. Zero doses are added to it,
                                // so later ceilings of the same plot see those entries as well.
                                plotsIntakeDoses = plotsIntakeDosesBr.Value[plotId];
                                // Complete combinations for View
                                foreach (FertiElements fertiElement in FertiAccessDalService.GetFertiCeilingElements())
                                {
                                    foreach (FertilizerKinds fertilizerKind in FertiAccessDalService.GetFertiCeilingFertilizerKinds())
                                    {
                                        // A zero dose is only added when no dose of a selected
                                        // status exists for the combination, so the view always
                                        // gets every combination.
                                        if (plotsIntakeDoses.Where(item => item.FertiElements == fertiElement && item.FertilizerKind == fertilizerKind && actionStatuses.Contains(item.ActionStatus)).IsNullOrEmpty())
                                        {
                                            plotsIntakeDoses.Add(new IntakeDose()
                                            {
                                                ActionStatus = fertiCeilingParameters.ActionStatus,
                                                FertiElements = fertiElement,
                                                FertilizerKind = fertilizerKind,
                                                IntakeDoseKind = IntakeDoseKinds.Foreseen,
                                                IntakeDoseValue = 0,
                                            });
                                        }
                                    }
                                }
                            }
                            // Stores the total ceiling copy with the per-plot doses.
                            FertiAccessDalService.AddFertiCeilingSummary(fertiCeilingSummaryBr.Value, plotId, fertiCeiling, plotsIntakeDoses);
                        }
                    }
                }
            }
            // When no ceiling applies, a requested plot keeps the empty collection created at the
            // start.
            return fertiCeilingSummaryBr;
        }
        /// <summary>
        /// Load Intake Dose Comparisons
        /// </summary>
        /// <param name="plotIds">Ids of plots</param>
        /// <param name="actionStatus">Status of actions or recommandations</param>
        /// <returns>BusinessResult</returns>
        public static BusinessResult<IntakeDoseComparisonCollection> LoadIntakeDoseComparisons(List<Guid> plotIds, ActionStatuses actionStatus)
        {
            // Checks null Parameters
            ParameterHelper.CheckNullParameter(plotIds, "plotIds");

            // Unlike the ceiling summaries, Value stays null for an empty list or any early exit.
            BusinessResult<IntakeDoseComparisonCollection> intakeDoseComparisonCollectionBr = new BusinessResult<IntakeDoseComparisonCollection>();
            if (plotIds.IsEmpty())
            {
                return intakeDoseComparisonCollectionBr;
            }

            // Doses before intake are loaded for the requested plots and the single given status.
            BusinessResult<Dictionary<Guid, FertiElementValueCollection>> dosesBeforeIntakeBr = BellatroFertiEngineService.LoadDosesBeforeIntake(plotIds, actionStatus, null);
            intakeDoseComparisonCollectionBr.Merge(dosesBeforeIntakeBr);
            // A null Value also ends the method, because each plot id is read from it below.
            if (!intakeDoseComparisonCollectionBr.IsSuccess || dosesBeforeIntakeBr.Value == null)
            {
                return intakeDoseComparisonCollectionBr;
            }

            BusinessResult<Dictionary<Guid, IntakeDoseCollection>> plotsIntakeDosesBr = FertiAccessDalService.LoadIntakeDoses(plotIds,
                new IntakeDoseParameters()
                {
                    ActionStatus = actionStatus,
                    FertiElements = FertiElements.All,
                    FertilizerKinds = FertilizerKinds.Organic | FertilizerKinds.Mineral,
                    IntakeDoseKinds = IntakeDoseKinds.Realized,
                }, null);

            // Realized doses are loaded here, whereas the ceiling summaries use foreseen ones.
            intakeDoseComparisonCollectionBr.Merge(plotsIntakeDosesBr);
            if (!intakeDoseComparisonCollectionBr.IsSuccess || plotsIntakeDosesBr.Value == null)
            {
                return intakeDoseComparisonCollectionBr;
            }

            // Value is only created once both loads have succeeded.
            intakeDoseComparisonCollectionBr.Value = new IntakeDoseComparisonCollection();
            foreach (Guid plotId in plotIds)
            {
                IntakeDoseComparison item = new IntakeDoseComparison();
                item.PlotId = plotId;
                // Each plot id is read with the dictionary indexer, which throws
                // KeyNotFoundException if either load returned no entry for it.
                item.DosesBeforeIntakes = dosesBeforeIntakeBr.Value[plotId];
                item.IntakeDoses = plotsIntakeDosesBr.Value[plotId];
                intakeDoseComparisonCollectionBr.Value.Add(item);
            }
            return intakeDoseComparisonCollectionBr;
        }

        /// <summary>
        /// Load crop comparaisons
        /// </summary>
        /// <param name="ids">Ids of exploitations or blocks</param>
        /// <param name="isPlotIds">is the ids an Ids of plots</param>
        /// <returns>CropComparisonCollection</returns>
        public static BusinessResult<CropComparisonCollection> LoadCropComparaisons(List<Guid> ids, bool isPlotIds)
        {
            // Checks null Parameters
            ParameterHelper.CheckNullParameter(ids, "ids");

            // Whether ids are read as plot ids or as other ids is decided by isPlotIds in the
            // data-access call. Only the null check is made here.
            return FertiAccessDalService.LoadCropComparaisons(ids, isPlotIds, null);
        }
    }
}
