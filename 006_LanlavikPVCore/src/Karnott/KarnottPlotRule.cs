/*
 * Resolves time overlaps between plots whose surfaces overlap by trimming their internal sowing
 * and harvesting dates. ComputeDates first groups plots under main-plot chains and closes date
 * gaps between successive sheets. It then finds pairs whose surfaces and date ranges overlap.
 * Those pairs are resolved one plot at a time: each round picks the lowest-priority plot still in
 * conflict and trims it against its partners, so higher-priority plots keep their dates. Conflict
 * keys are positions in the extended list, so that list is shrunk only after every conflict is
 * handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.PV.Common.Karnott;
using Lanlavik.Data;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Common;

namespace Lanlavik.PV.Core.Karnott
{
    public static class KarnottPlotRule
    {
        /// <summary>
        /// Returns the input unchanged when it is null or holds fewer than two plots; otherwise
        /// returns a new list that may hold fewer plots.
        /// </summary>
        public static List<KarnottPlot> ComputeDates(List<KarnottPlot> plots)
        {
            if (plots == null || plots.Count < 2) //nothing to do
            {
                return plots;
            }
            List<KarnottPlot> extendedPlots = ComputeExtendedDates(plots);
            // ComputeExtendedDates keeps only plots collected under main plots, so the list can
            // drop below two here.
            if (extendedPlots == null || extendedPlots.Count < 2) //nothing to do
            {
                return extendedPlots;
            }

            List<KarnottConflictedPlot> conflictedPlots = ComputeConflicts(extendedPlots);
            // Every index taking part in at least one conflict; a plot found in several pairs
            // appears once.
            HashSet<int> conflictedPlotIndexes = new HashSet<int>();
            foreach(KarnottConflictedPlot item in conflictedPlots)
            {
                conflictedPlotIndexes.Add(item.FirstKey);
                conflictedPlotIndexes.Add(item.SecondKey);
            }

            while (conflictedPlotIndexes.Any())
            {
                // Non-main plots of the latest Year come first; this plot is the one trimmed,
                // while its partners keep their dates.
                int currentkey = GetLessPriorityPlotKey(extendedPlots, conflictedPlotIndexes);
                foreach(KarnottConflictedPlot item in conflictedPlots.Where(item => item.FirstKey == currentkey || item.SecondKey == currentkey))
                {
                    int otherKey = item.FirstKey == currentkey ? item.SecondKey : item.FirstKey;
                    // When either range contains the other, this plot's SowingDate is set to its
                    // HarvestingDate and its remaining conflicts are skipped.
                    if (IsInclude(extendedPlots[otherKey], extendedPlots[currentkey]))
                    {
                        extendedPlots[currentkey].SowingDate = extendedPlots[currentkey].HarvestingDate;
                        break;
                    }
                    else
                    {
                        // The partner starts on or after this plot, so this plot's harvest is cut
                        // to the day before. Example: current 1–20 Mar and partner 10–30 Mar give
                        // current 1–9 Mar; the next check (9 Mar ≥ 30 Mar) then fails.
                        if (DateHelper.IsGreaterThanOrEqualTo(extendedPlots[otherKey].InternalSowingDate, extendedPlots[currentkey].InternalSowingDate, DateComparisonType.All))
                        {
                            extendedPlots[currentkey].InternalHarvestingDate = extendedPlots[otherKey].InternalSowingDate.AddDays(-1);
                        }

                        // This plot ends on or after the partner, so its sowing moves to the day
                        // after the partner's harvest. Example: current 15 Mar–5 Apr and partner
                        // 1–20 Mar; the first check fails and sowing becomes 21 Mar.
                        if (DateHelper.IsGreaterThanOrEqualTo(extendedPlots[currentkey].InternalHarvestingDate, extendedPlots[otherKey].InternalHarvestingDate, DateComparisonType.All))
                        {
                            extendedPlots[currentkey].InternalSowingDate = extendedPlots[otherKey].InternalHarvestingDate.AddDays(1);
                        }
                    }
                }
                conflictedPlotIndexes.Remove(currentkey);
                // Dropping the plot and all its pairs means partners are never trimmed against it
                // later. Each round shrinks the set until the loop ends, and only then may plots
                // be removed without breaking the index keys.
                conflictedPlots.RemoveAll(item => item.FirstKey == currentkey || item.SecondKey == currentkey);
            }

            //suppression plot non valide
            for (int i = extendedPlots.Count - 1; i >= 0; --i)
                if (DateHelper.IsGreaterThanOrEqualTo(extendedPlots[i].InternalSowingDate, extendedPlots[i].InternalHarvestingDate, DateComparisonType.All))
                    extendedPlots.RemoveAt(i);

            // The result excludes every plot whose internal sowing date is on or after its
            // internal harvesting date.
            return extendedPlots;
        }

        private static List<KarnottPlot> ComputeExtendedDates(List<KarnottPlot> plots)
        {
            List<KarnottPlot> karnottPlotsWithExtendedDates = new List<KarnottPlot>();
            // A deep copy sorted with main plots first, then by descending Year. Because RemoveAll
            // keeps this order, plotsToProcess[0] is a main plot whenever the loop condition
            // holds.
            List<KarnottPlot> plotsToProcess = ((List<KarnottPlot>)CloneableManager.DeepCopy(plots
                                      .OrderByDescending(item => item.IsMain)
                                      .ThenByDescending(item => item.Year)
                                      .ToList()));
            // on sépare les plots en Lot => Feuilles
            // un lot commence par une plot principal cad dont l'id n'est le main plot d'aucun autre plot
            // ---------------------
            //À propos de old.Id == item.MainPlotId, il y aura moins d'itérations que old.MainPlotId == item.Id
            //car par définition, il y aura toujours moins de plots qui ont un MainPlot que le nombre total de plot
            // ---------------------
            // la dernière condition fonctionne lorsqu'il existe plusieurs lots après une découpe

            while (plotsToProcess.Count > 0 && plotsToProcess.FirstOrDefault(item => item.IsMain == true) != null)
            {
                KarnottPlot currentPlot = plotsToProcess[0];
                // Sheets are plots naming the current plot as MainPlotId. The PreviousPlotId chain
                // is then followed so that the sheets of each earlier plot join the same group.
                List<KarnottPlot> sheets = plotsToProcess.FindAll(item => item.MainPlotId == currentPlot.PlotId);
                KarnottPlot previousPlot = plotsToProcess.FirstOrDefault(item => item.PlotId == currentPlot.PreviousPlotId);
                while (previousPlot != null)
                {
                    sheets.AddRange(plotsToProcess.FindAll(item => item.MainPlotId == previousPlot.PlotId));
                    previousPlot = plotsToProcess.FirstOrDefault(item => item.PlotId == previousPlot.PreviousPlotId);
                }
                // Collected sheets leave plotsToProcess; plots never collected under a main plot
                // are not added to the result.
                plotsToProcess.RemoveAll(item => sheets.Select(item2 => item2.PlotId).Contains(item.PlotId));
                // Ordered by harvest so each sheet can be extended back to the day after its
                // predecessor's harvest.
                sheets = sheets.OrderBy(item => item.InternalHarvestingDate).ToList();
                if (sheets.Count > 1)
                {
                    for (int i = 1; i < sheets.Count; ++i)
                    {
                        // Only gaps are closed. Example: if the predecessor was harvested 10 Mar,
                        // a sheet sown 20 Mar becomes 11 Mar, while one sown 5 Mar is left as is.
                        if (DateHelper.IsGreaterThan(sheets[i].InternalSowingDate, sheets[i - 1].InternalHarvestingDate.AddDays(1), DateComparisonType.All))
                        {
                            sheets[i].InternalSowingDate = sheets[i - 1].InternalHarvestingDate.AddDays(1);
                        }
                    }
                }
                karnottPlotsWithExtendedDates.AddRange(sheets);
            }
            return karnottPlotsWithExtendedDates;
        }

        /// <summary>
        /// Keeps the index that IsPrioToCompute prefers. The first enumerated index seeds the scan,
        /// so it wins ties; -1 comes back only for an empty set.
        /// </summary>
        private static int GetLessPriorityPlotKey(List<KarnottPlot> plots, HashSet<int> conflictPlotIndexes)
        {
            int lessPrioIndex = -1;
            foreach (int plotIndex in conflictPlotIndexes)
            {
                if (lessPrioIndex == -1)
                {
                    lessPrioIndex = plotIndex;
                    continue;
                }
                if (IsPrioToCompute(plots[plotIndex], plots[lessPrioIndex]))
                {
                    lessPrioIndex = plotIndex;
                }
            }

            return lessPrioIndex;
        }

        private static List<KarnottConflictedPlot> ComputeConflicts(List<KarnottPlot> plots)
        {
            // Each plot becomes a surface decoded from base64 WKB plus a date interval ending the
            // day after harvest, so the harvest day falls inside it.
            List<SurfaceLifetimeOverlap.Item> items = plots
                .Select(item => new SurfaceLifetimeOverlap.Item(GeometryBase.FromWKB(Convert.FromBase64String(item.Wkb)), Interval.Make(item.InternalSowingDate.Date, item.InternalHarvestingDate.Date.AddDays(1))))
                .ToList();
            // Surfaces are run through SnapAndNode with a 1e-06 tolerance before overlap testing.
            SnapAndNode.Run(items.Select(item => item.Surface).ToList(), 1e-06);

            // Each returned pair holds positions in plots, which ComputeDates uses as indexes into
            // that same list.
            return new SurfaceLifetimeOverlap().Run(items)
                .Select(item => new KarnottConflictedPlot() { FirstKey = item.Item1, SecondKey = item.Item2 })
                .ToList();
        }

        /// <summary>
        /// True when newPlot should be trimmed before lastPlot. A non-main plot beats a main one;
        /// between plots of equal kind, the later Year wins.
        /// </summary>
        private static bool IsPrioToCompute(KarnottPlot newPlot, KarnottPlot lastPlot)
        {
            if (newPlot.IsMain == lastPlot.IsMain)
            {
                return newPlot.Year > lastPlot.Year;
            }
            return !newPlot.IsMain;
        }

        /// <summary>
        /// Inclusive containment of internal dates in either direction; identical ranges count as
        /// included.
        /// </summary>
        private static bool IsInclude(KarnottPlot p1, KarnottPlot p2)
        {
            bool p1IsIncludeInP2 = DateHelper.IsGreaterThanOrEqualTo(p1.InternalSowingDate, p2.InternalSowingDate, DateComparisonType.All) && DateHelper.IsGreaterThanOrEqualTo(p2.InternalHarvestingDate, p1.InternalHarvestingDate, DateComparisonType.All);
            bool p2IsIncludeInP1 = DateHelper.IsGreaterThanOrEqualTo(p2.InternalSowingDate, p1.InternalSowingDate, DateComparisonType.All) && DateHelper.IsGreaterThanOrEqualTo(p1.InternalHarvestingDate, p2.InternalHarvestingDate, DateComparisonType.All);
            return p1IsIncludeInP2 || p2IsIncludeInP1;
        }
    }
}
