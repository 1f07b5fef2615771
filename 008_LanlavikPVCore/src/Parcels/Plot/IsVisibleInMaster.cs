/*
 * Decides whether one plot view may be shown, given the current display mode (map or not), the
 * plot filter and a surface unit. Get runs the checks in a fixed order and returns false at the
 * first one that fails: trace/map rules, plot kind, crop, variety, islet, city, area, PAC crop,
 * OAD fertilizing and date. Each private check reads the same Filter, and the kind checks also
 * read IsMapMode. Filter and its PlotFilterSettings must be set before Get is called.
 * SurfaceLookupUnit must also be set when an area range is active.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using System;
using System.Linq;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Checks how to display plot
    /// </summary>
    public class IsVisibleInMaster
    {
         #region Properties

        /// <summary>
        /// True if mode map
        /// </summary>
        public Boolean IsMapMode { get; set; }

        /// <summary>
        /// unit for surface
        /// </summary>
        public Common.List.Unit.LookupUnit SurfaceLookupUnit { get; set; }

        /// <summary>
        /// Filter of plot
        /// </summary>
        public PlotFilter Filter { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Check if we can display plot
        /// </summary>
        /// <param name="view">The plot view</param>
        /// <returns>True if all filter are true</returns>
        public Boolean Get(InputPlot.PlotView view)
        {
            // ne pas afficher les trace dans le mode topo
            if (view.IsTrace && !IsMapMode)
            {
                return false;
            }

            // ne pas afficher les champ sans map id quand on est en mode map
            if (view.MapObjectId == Guid.Empty && IsMapMode)
            {
                // In map mode a plot needs a map object to be drawn, so a view whose MapObjectId
                // is Guid.Empty is rejected before any filter is read.
                return false;
            }
            // The kind check comes before the list filters. A plot whose kind is switched off is
            // rejected without looking at its crop, variety or location.
            if (!IsPlotKindVisible(view))
            {
                return false;
            }

            // check if crop is visible
            if (!IsCropVisible(view))
            {
                return false;
            }

            // check if variety is visible
            if (!IsVarietyVisible(view))
            {
                return false;
            }

            // check if islet is visible
            if (!IsIsletVisible(view))
            {
                return false;
            }

            // check if city is visiblecity
            if (!IsCityVisible(view))
            {
                return false;
            }

            if (!IsAreaVisible(view))
            {
                return false;
            }

            // check if PAC crop is visible
            if (!this.IsPacCropVisible(view))
            {
                return false;
            }

            // check if OAD fertilizing is visible
            if (!this.IsOadFertilizingVisible(view))
            {
                return false;
            }

            // check if date is visible
            if (!IsDateVisible(view))
            {
                return false;
            }

            // Reached only when every check above returned true.
            return true;
        }


        /// <summary>
        /// Sends each plot kind to its own flag test. A PVPlotKind that is not one of the four
        /// listed cases falls through to false, so that kind is never shown.
        /// </summary>
        private Boolean IsPlotKindVisible(InputPlot.PlotView view)
        {
            switch (view.PlotCrop.PVPlotKind)
            {
                case PVPlotKinds.Main:
                    return IsMainPlotVisible();
                case PVPlotKinds.Secondary:
                    return IsSecondaryPlotVisible();
                case PVPlotKinds.PreviousUndersown:
                    return IsPreviousUndersownPlotVisible();
                case PVPlotKinds.Trace:
                    return IsTraceVisible();
            }
            return false;
        }

        /// <summary>
        /// Main plots show when their flag is exactly 1. With no kind flag checked at all (main,
        /// secondary, undersown all 0, and trace 0 or not in map mode), every kind shows. For
        /// example, all flags 0 makes main visible. Main 0 with trace 1 in map mode hides main
        /// plots.
        /// </summary>
        private Boolean IsMainPlotVisible()
        {
            return (Filter.PlotFilterSettings.IsMainPlotVisible == 1) ||
                    ((Filter.PlotFilterSettings.IsMainPlotVisible == 0) &&
                     (Filter.PlotFilterSettings.IsSecondaryPlotVisible == 0) &&
                     (Filter.PlotFilterSettings.IsUndersownPlotVisible == 0) &&
                     ((Filter.PlotFilterSettings.IsTraceVisible == 0) || !IsMapMode));
        }

        /// <summary>
        /// Same rule as main plots, keyed on IsSecondaryPlotVisible. Only the value 1 counts as
        /// checked.
        /// </summary>
        private Boolean IsSecondaryPlotVisible()
        {
            return (Filter.PlotFilterSettings.IsSecondaryPlotVisible == 1) ||
                    ((Filter.PlotFilterSettings.IsMainPlotVisible == 0) &&
                     (Filter.PlotFilterSettings.IsSecondaryPlotVisible == 0) &&
                     (Filter.PlotFilterSettings.IsUndersownPlotVisible == 0) &&
                     ((Filter.PlotFilterSettings.IsTraceVisible == 0) || !IsMapMode));
        }

        /// <summary>
        /// Same rule as main plots, keyed on IsUndersownPlotVisible.
        /// </summary>
        private Boolean IsPreviousUndersownPlotVisible()
        {
            return (Filter.PlotFilterSettings.IsUndersownPlotVisible == 1) ||
                    ((Filter.PlotFilterSettings.IsMainPlotVisible == 0) &&
                     (Filter.PlotFilterSettings.IsSecondaryPlotVisible == 0) &&
                     (Filter.PlotFilterSettings.IsUndersownPlotVisible == 0) &&
                     ((Filter.PlotFilterSettings.IsTraceVisible == 0) || !IsMapMode));
        }

        /// <summary>
        /// Traces can appear only in map mode. Unlike the other kinds, any nonzero trace flag
        /// counts as checked. Traces also show when all four flags are 0.
        /// </summary>
        private Boolean IsTraceVisible()
        {
            return IsMapMode &&
                    (Filter.PlotFilterSettings.IsTraceVisible != 0 ||
                     ((Filter.PlotFilterSettings.IsMainPlotVisible == 0) && 
                     (Filter.PlotFilterSettings.IsSecondaryPlotVisible == 0) &&
                     (Filter.PlotFilterSettings.IsUndersownPlotVisible == 0) &&
                     (Filter.PlotFilterSettings.IsTraceVisible == 0)));
        }

        /// <summary>
        /// An empty crop filter accepts everything. Traces skip this test because they carry no
        /// crop selection to compare.
        /// </summary>
        private Boolean IsCropVisible(InputPlot.PlotView view)
        {
            // we must accept all crop if filter crop is empty
            if ((Filter.CropIds.IsNullOrEmpty()) || view.IsTrace)
            {
                return true;
            }
            else
            {
                if (!view.PlotCrop.CropId.IsNullOrEmpty())
                {
                    return Filter.CropIds.Contains(view.PlotCrop.CropId.Value);
                }
            }

            // A non-empty crop filter with a plot that has no crop id ends here, so such a plot is
            // hidden.
            return false;
        }

        /// <summary>
        /// Same pattern as the crop check, applied to the variety id. Traces are also exempt here.
        /// </summary>
        private Boolean IsVarietyVisible(InputPlot.PlotView view)
        {
            // we must accept all variety if filter variety is empty
            if ((Filter.VarietyIds.IsNullOrEmpty()) || view.IsTrace)
            {
                return true;
            }
            else
            {
                if (!view.PlotCrop.VarietyId.IsNullOrEmpty())
                {
                    return Filter.VarietyIds.Contains(view.PlotCrop.VarietyId.Value);
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike crop and variety, islet, city, PAC crop and OAD fertilizing have no trace
        /// exemption. A trace without an islet id is hidden once an islet filter is set.
        /// </summary>
        private Boolean IsIsletVisible(InputPlot.PlotView view)
        {
            // we must accept all islet if filter islet is empty
            if (Filter.IsletIds.IsNullOrEmpty())
            {
                return true;
            }
            else
            {
                if (!view.PlotDescription.IsletId.IsNullOrEmpty())
                {
                    return Filter.IsletIds.Contains(view.PlotDescription.IsletId.Value);
                }
            }

            return false;
        }

        private Boolean IsCityVisible(InputPlot.PlotView view)
        {
            // we must accept all city if filter city is empty
            if (Filter.CityIds.IsNullOrEmpty())
            {
                return true;
            }
            else
            {
                // City ids are strings, so an empty or null city counts as missing. That plot is
                // hidden when the city filter has entries.
                if (!string.IsNullOrEmpty(view.PlotDescription.CityId))
                {
                    return Filter.CityIds.Contains(view.PlotDescription.CityId);
                }
            }

            return false;
        }
        
        private Boolean IsPacCropVisible(InputPlot.PlotView view)
        {
            // we must accept all crop if filter crop is empty
            if (Filter.PACCropIds.IsNullOrEmpty())
            {
                return true;
            }
            else
            {
                // A plot without a PAC record is treated like one without a PAC crop id and is
                // hidden while the PAC filter has entries.
                if (view.PlotPAC != null && !view.PlotPAC.PACCropId.IsNullOrEmpty())
                {
                    return Filter.PACCropIds.Contains(view.PlotPAC.PACCropId.Value);
                }
            }

            return false;
        }

        private Boolean IsOadFertilizingVisible(InputPlot.PlotView view)
        {
            // we must accept all Oad Fertilizing if filter Oad Fertilizing is empty
            if (Filter.OADFertilizingIds.IsNullOrEmpty())
            {
                return true;
            }
            else
            {
                if (!view.PlotDescription.OADFertilizingId.IsNullOrEmpty())
                {
                    return Filter.OADFertilizingIds.Contains(view.PlotDescription.OADFertilizingId.Value);
                }
            }

            return false;
        }

        private Boolean IsAreaVisible(InputPlot.PlotView view)
        {
            // No area range, or an empty one, accepts every plot without touching
            // SurfaceLookupUnit.
            if (Filter.Area == null || Filter.Area.IsEmpty)
            {
                return true;
            }

            // The stored surface is converted to the filter's unit by multiplying by the unit's
            // Conversion factor before comparing. For example, 3 × 0.5 gives 1.5.
            var surface = view.PlotSurfaces.Surface * SurfaceLookupUnit.Conversion;

            var result = true;
            // A negative bound means that side of the range is unused. Both bounds are exclusive.
            // For example, with Min 2 and Max 5, a surface of 2 or 5 is hidden, while 3 is shown.
            if (Filter.Area.Min >= Decimal.Zero)
            {
                result = surface > Filter.Area.Min;
            }

            if (Filter.Area.Max >= Decimal.Zero)
            {
                result = result && surface < Filter.Area.Max;
            }

            return result;
        }

        private Boolean IsDateVisible(InputPlot.PlotView view)
        {
            var result = true;

            // DateToday equal to 1 takes precedence over FilterDate, using the current time as the
            // reference. A plot passes when it was sown, actually or by estimate, on or before
            // that moment, and it is harvested or destroyed, actually or by estimate, on or after
            // it.
            if (Filter.PlotFilterSettings.DateToday == 1)
            {
                // trace always visible
                result = view.IsTrace || ((view.PlotCrop.SowingDate.IsLessThanOrEqualTo(DateTime.Now) || view.PlotCrop.EstimatedSowingDate.IsLessThanOrEqualTo(DateTime.Now))
                          && (view.PlotCrop.HarvestingDate.IsGreaterThanOrEqualTo(DateTime.Now) || view.PlotCrop.EstimatedHarvestingDate.IsGreaterThanOrEqualTo(DateTime.Now) || view.PlotCrop.DestructionDate.IsGreaterThanOrEqualTo(DateTime.Now) || view.PlotCrop.EstimatedDestructionDate.IsGreaterThanOrEqualTo(DateTime.Now)));
            }
            else if (Filter.PlotFilterSettings.FilterDate.HasValue)
            {
                // trace always visible
                result = view.IsTrace || ((view.PlotCrop.SowingDate.IsLessThanOrEqualTo(Filter.PlotFilterSettings.FilterDate) || view.PlotCrop.EstimatedSowingDate.IsLessThanOrEqualTo(Filter.PlotFilterSettings.FilterDate))
                         && (view.PlotCrop.HarvestingDate.IsGreaterThanOrEqualTo(Filter.PlotFilterSettings.FilterDate) || view.PlotCrop.EstimatedHarvestingDate.IsGreaterThanOrEqualTo(Filter.PlotFilterSettings.FilterDate) || view.PlotCrop.DestructionDate.IsGreaterThanOrEqualTo(Filter.PlotFilterSettings.FilterDate) || view.PlotCrop.EstimatedDestructionDate.IsGreaterThanOrEqualTo(Filter.PlotFilterSettings.FilterDate)));
            }

            // When neither DateToday is 1 nor a FilterDate is set, no date restriction applies and
            // result stays true.
            return result;
        }
        #endregion
    }
}
