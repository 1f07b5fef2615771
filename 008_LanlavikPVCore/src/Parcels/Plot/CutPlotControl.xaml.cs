/*
 * Displays the surface figures of a plot being cut and, in map mode, a map whose selection follows
 * the current row of the cut grid. The Loaded handler does the setup. Outside map mode it hides
 * the plan-surface elements. In map mode it subscribes to grid currency changes and loads the cut
 * views' map objects into the map. It then writes the surface texts, picks the gap summary label,
 * re-enables navigation on error and syncs the map selection. Unloaded turns that navigation flag
 * back off, so the two handlers work as a pair.
 */
namespace Lanlavik.PV.Core.Parcels.Plot
{
    using global::Lanlavik.PV.Core.Map.UIMapForm;
    using global::Lanlavik.IC.Core.Tools;
    using global::Lanlavik.PV.Common;
    using global::Lanlavik.PV.Common.Parcels.Plot;
    using global::Lanlavik.Rights;
    using global::Lanlavik.Windows;
    using global::Lanlavik.Windows.Rights;
    using FunctionManager = global::Lanlavik.Windows.Rights.FunctionManager;
    using global::Lanlavik.Windows.Scaling;
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for CutPlotControl.xaml
    /// </summary>
    public partial class CutPlotControl : UIControl
    {
        /// <summary>
        /// Null whenever the DataContext is not an InputPlotModule; the Loaded handler dereferences
        /// it before any null check, so the data context must be set before the control loads.
        /// </summary>
        public new InputPlotModule Module
        {
            get
            {
                return this.DataContext as InputPlotModule;
            }
        }

        public CutPlotControl()
        {
            InitializeComponent();
            this.Loaded += this.CutPlotControl_Loaded;
            this.Unloaded += this.CutPlotControl_Unloaded;

            this.xCutMapControl.Dpi = UIMapHelper.GetScreenDpi();

            // Scales the map by the inverse of the total scale factor, so a factor of 1.25 gives a
            // transform of 0.8 on each axis.
            this.xCutMapControl.LayoutTransform = new ScaleTransform(ScalingHelper.InverseTotalScaleFactor, ScalingHelper.InverseTotalScaleFactor);
        }

        private void CutPlotControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Set can navigate to false to prevent race condition in unloaded event
            if (this.Module != null && this.Module.CurrentItems != null)
            {
                this.Module.CurrentItems.CanNavigateOnError = false;
            }
        }

        private void CutPlotControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.Module.IsMapMode == false)
            {
                FunctionManager.SetOverrideVisibility(this.xImageBorder, Visibility.Collapsed);
                FunctionManager.SetOverrideVisibility(this.xPlanSurfaceTableRow, Visibility.Collapsed);
                FunctionManager.SetOverrideVisibility(this.xSecondarySurfacePlanTableRow, Visibility.Collapsed);
                FunctionManager.SetOverrideVisibility(this.xPlotPlanSurfaceColumn, Visibility.Collapsed);
                FunctionManager.SetOverrideVisibility(this.xPlotPlanSurfaceUnitColumn, Visibility.Collapsed);
            }
            else
            {
                // Subscribed only in map mode, so grid row changes drive map selection only when a
                // map exists.
                this.xCutPlotGrid.Items.CurrentChanged += this.Items_CurrentChanged;
                // Cut views with an empty map object id are filtered out, so only views that have
                // a map object are passed to the map.
                UIMapHelper.SetupCutMapControl(this.xCutMapControl, this.Module.MapEngine.Content, this.Module.CutViews.Select(item => item.MapObjectId).Where(id => id != Guid.Empty));
            }

            // The format string is built by splicing SurfaceFormat into a composite format, e.g.
            // "N2" gives "{0:N2}", so 1234.5 renders as "1,234.50" under an en-US culture,
            // followed by a space and the unit symbol.
            this.xSurfaceTextBlock.Text = string.Format(CultureInfo.CurrentCulture, "{0:" + this.Module.SurfaceFormat + "}", this.Module.CuttingView.PlotSurfaces.ConvertedSurface) + " " + this.Module.CuttingView.PlotSurfaces.SurfaceUnitSymbol;

            this.xPlanSurfaceTextBlock.Text = string.Format(CultureInfo.CurrentCulture, "{0:" + this.Module.SurfaceFormat + "}", this.Module.CuttingView.PlotSurfaces.ConvertedPlanSurface) + " " + this.Module.CuttingView.PlotSurfaces.SurfaceUnitSymbol;

            // Only a main plot whose secondary-surface right is not None gets the GapMainCrop
            // label; every other combination falls back to Gap.
            if (this.Module.CuttingView.PlotCrop.PVPlotKind == PVPlotKinds.Main)
            {
                if (this.Module.CutSecondarySurfaceRightType != RightType.None)
                {
                    this.xPlotNameColumnSummary.Text = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.GapMainCrop");
                }
                else
                {
                    this.xPlotNameColumnSummary.Text = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.Gap");
                }
            }
            else
            {
                this.xPlotNameColumnSummary.Text = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.Gap");
            }

            if (this.Module.CutSecondarySurfaceRightType == RightType.None)
            {
                // With no secondary-surface right there is no secondary gap to show, so its
                // summary row is collapsed.
                FunctionManager.SetOverrideVisibility(this.xGapSecondarySummaryRow, Visibility.Collapsed);
            }

            // Set can navigate to true to resume navigation
            if (this.Module != null && this.Module.CurrentItems != null)
            {
                this.Module.CurrentItems.CanNavigateOnError = true;
            }

            // Syncs the map with whatever row is already current, since CurrentChanged only fires
            // on later changes.
            this.UpdateMapSelection();
        }

        private void Items_CurrentChanged(object sender, EventArgs e)
        {
            this.UpdateMapSelection();
        }

        /// <summary>
        /// Clears the map selection, then selects the map object of the grid's current row. Outside
        /// map mode it does nothing. If the current row is not an IMapObjectView, the map is left
        /// with nothing selected.
        /// </summary>
        private void UpdateMapSelection()
        {
            if (this.Module.IsMapMode == false)
            {
                return;
            }

            ToolSelect selectTool = this.xCutMapControl.ToolManager.Select;
            selectTool.UnselectAll();
            var plotView = this.xCutPlotGrid.Items.CurrentItem as IMapObjectView;

            if (plotView == null)
            {
                return;
            }

            selectTool.Select(plotView.MapObjectId);
        }
    }
}
