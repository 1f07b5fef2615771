/*
 * Tracks how plot edits affect ZNT spreading surfaces and applies the rules that keep those
 * surfaces consistent with a plot's area. An instance gathers two sticky flags across delete,
 * geometry change, merge and cut events, and the flags stay set until Reset; the change, merge and
 * cut events also mark the spreading surfaces they touch as not calculated. The static methods
 * react to a user editing the plot surface or one spreading surface: they adjust the sibling
 * spreading surfaces, and they clear ZNTComputedWithSnas once none of them is still calculated.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Common.Linq;
using static Lanlavik.Math;
using Lanlavik.PV.Common.List.ZNT;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;

namespace Lanlavik.PV.Core.Map.Znt
{
    /// <summary>
    /// Object that allow to encapsulate last ZNT spreading rules.
    /// </summary>
    public class ZntSpreadingSurface
    {
        /// <summary>
        /// Gets a value indicating whether the user should be warned to update the excluded area.
        /// </summary>
        public bool UpdatedExcludedAreaWarning { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the excluded plot should be recomputed.
        /// </summary>
        public bool RefreshExcludedAreas { get; private set; }

        public void Reset()
        {
            UpdatedExcludedAreaWarning = false;
            RefreshExcludedAreas = false;
        }

        public void Deleted(IEnumerable<PlotView> deleted)
        {
            // A deletion sets only the recompute flag, never the warning, and leaves the deleted
            // plots' surfaces untouched.
            RefreshExcludedAreas = RefreshExcludedAreas || HaveAnySurfaceCalculated(deleted);
        }

        public void GeometryModified(IEnumerable<PlotView> modified)
        {
            bool haveAnySurfaceCalculated = HaveAnySurfaceCalculated(modified);

            UpdatedExcludedAreaWarning |= haveAnySurfaceCalculated;
            RefreshExcludedAreas |= haveAnySurfaceCalculated;

            SetIsSurfaceCalculated(modified, false);
        }

        public void Merged(PlotView result, IEnumerable<PlotView> sources)
        {
            // The flags depend on the source plots, while only the merged result is reset to not
            // calculated.
            bool haveAnySurfaceCalculated = HaveAnySurfaceCalculated(sources);

            UpdatedExcludedAreaWarning |= haveAnySurfaceCalculated;
            RefreshExcludedAreas |= haveAnySurfaceCalculated;

            SetIsSurfaceCalculated(result.Yield(), false);
        }

        public void Cutted(IEnumerable<PlotView> results)
        {
            bool haveAnySurfaceCalculated = HaveAnySurfaceCalculated(results);

            UpdatedExcludedAreaWarning |= haveAnySurfaceCalculated;
            RefreshExcludedAreas |= haveAnySurfaceCalculated;

            SetIsSurfaceCalculated(results, false);
        }

        public static void SurfaceUserChanged(PlotSurfacesView plotSurfaces, decimal newValue, decimal oldValue, int decimals)
        {
            foreach (PlotZNTSpreadingSurfaceView spreadingSurface in plotSurfaces.PlotZNTSpreadingSurfaces)
            {
                if (!spreadingSurface.IsEditing)
                {
                    spreadingSurface.BeginEdit();
                }

                bool? calculated = spreadingSurface.IsCalculated;
                // A user-entered surface follows the new plot surface when it now exceeds it, or
                // when, rounded to decimals, it equalled the old plot surface. With decimals 2,
                // 10.00 against an old value of 10.004 both round to 10.00, so the surface takes
                // the new value.
                if (calculated == false && (spreadingSurface.SpreadingSurface > newValue || Round(RoundKind.TowardsNearest, spreadingSurface.SpreadingSurface.Value, decimals) == Round(RoundKind.TowardsNearest, oldValue, decimals)))
                {
                    spreadingSurface.SpreadingSurface = newValue;
                }
                else if (calculated != false)
                {
                    var spreadingValue = spreadingSurface.SpreadingSurface.Value;
                    var delta = oldValue - spreadingValue;
                    if (newValue - delta < 0)
                    {
                        spreadingSurface.SpreadingSurface = 0;
                        spreadingSurface.IsCalculated = false;
                    }
                    else
                    {
                        spreadingSurface.SpreadingSurface = newValue - delta;
                    }
                }

                spreadingSurface.RefreshSpreadingSurface();
            }

            // Once no spreading surface remains calculated, ZNTComputedWithSnas is cleared.
            if (plotSurfaces.ZNTComputedWithSnas == true)
            {
                if (plotSurfaces.PlotZNTSpreadingSurfaces.All(item => item.IsCalculated == false))
                {
                    plotSurfaces.ZNTComputedWithSnas = false;
                }
            }
        }

        public static void ZtSurfaceUserChanged(PlotZNTSpreadingSurfaceView zntSurface, decimal newValue)
        {
            zntSurface.IsCalculated = false;

            // The stored surface is clamped to the range from 0 to the parent plot's Surface.
            if (newValue < 0)
            {
                zntSurface.SpreadingSurface = 0;
            }

            PlotSurfacesView parentView = (PlotSurfacesView)zntSurface.ParentView;
            if (newValue > parentView.Surface)
            {
                zntSurface.SpreadingSurface = parentView.Surface;
            }

            var zntContent = zntSurface.Module.InstanceFor(ZntKindDataProvider.Description).Content;
            ZntKindKind group = zntContent[zntSurface.ZNTKindId].Kind;
            foreach (PlotZNTSpreadingSurfaceView spreadingSurface in parentView.PlotZNTSpreadingSurfaces)
            {
                int? value = spreadingSurface.Order;
                int? spreadingOrder = zntSurface.Order;
                // Nullable comparisons are false when either Order or either surface is null, so
                // those entries are skipped. For example, within one kind group, setting order 1
                // to 4 caps order 3 from 6 to 4, while order 2 at 3 is left alone.
                if (value > spreadingOrder && spreadingSurface.SpreadingSurface > zntSurface.SpreadingSurface && zntContent[spreadingSurface.ZNTKindId].Kind == group)
                {
                    spreadingSurface.BeginEdit();
                    spreadingSurface.SpreadingSurface = zntSurface.SpreadingSurface;
                    spreadingSurface.IsCalculated = false;
                }
            }

            if (parentView.ZNTComputedWithSnas == true)
            {
                if (parentView.PlotZNTSpreadingSurfaces.All(item => item.IsCalculated == false))
                {
                    if (!parentView.IsEditing)
                    {
                        parentView.BeginEdit();
                    }

                    parentView.ZNTComputedWithSnas = false;
                }
            }
        }

        private static bool HaveAnySurfaceCalculated(IEnumerable<PlotView> views)
        {
            // Only IsCalculated equal to true counts; null and false do not, and an empty set of
            // views gives false.
            return views.SelectMany(item => item.PlotSurfaces.PlotZNTSpreadingSurfaces).Any(item => item.IsCalculated == true);
        }

        private static void SetIsSurfaceCalculated(IEnumerable<PlotView> views, bool value)
        {
            foreach (PlotView plotView in views)
            {
                foreach (PlotZNTSpreadingSurfaceView spreadings in plotView.PlotSurfaces.PlotZNTSpreadingSurfaces)
                {
                    // Surfaces that already hold the value are skipped, so they are not put into
                    // edit mode needlessly.
                    if (spreadings.IsCalculated != value)
                    {
                        if (!spreadings.IsEditing)
                        {
                            spreadings.BeginEdit();
                        }

                        spreadings.IsCalculated = value;
                    }
                }
            }
        }
    }
}
