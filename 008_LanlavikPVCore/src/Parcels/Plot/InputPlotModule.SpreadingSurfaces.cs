/*
 * Exposes the spreading-surface and cadastral-plot values that the plot form binds to, and reacts
 * to edits of SPE and ZNT spreading surfaces. The Changing handlers add an error violation for a
 * negative proposed value. The Changed handlers pass manual edits to the surface helpers and copy
 * the value through CopyPlotData. For crop plots, the SPE handler also keeps running totals up to
 * date and recomputes total surfaces. The private flag _isSurfacesToCalculate gates all of this
 * work. BeginUpdateMapObjectSurfacesLengths and EndUpdateMapObjectSurfacesLengths bracket batches
 * so totals are recomputed once at the end. Cadastral plots load lazily when their property
 * becomes visible, and their lookup unit and number format are cached on first read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.Znt;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.UI;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Common.Parcels.Plot.Plot, PlotView>
    {
        #region Window ZNT Reduction

        /// <summary>
        /// Gets or sets the ZNT Management Visibility
        /// </summary>
        public Visibility ZNTVisibility
        {
            get => GetValue(ZNTVisibilityProperty);
            set => SetValue(ZNTVisibilityProperty, value);
        }

        /// <summary>
        /// ZNTs the reduction visibility.
        /// </summary>
        public Visibility ZNTReductionVisibility
        {
            get => GetValue(ZNTReductionVisibilityProperty);
            set => SetValue(ZNTReductionVisibilityProperty, value);
        }

        /// <summary>
        /// SPE Manure Right Type.
        /// </summary>
        public RightType SPEManureRightType
        {
            get => GetValue(SPEManureRightTypeProperty);
            set => SetValue(SPEManureRightTypeProperty, value);
        }

        /// <summary>
        /// SPE Liquid Manure Right Type.
        /// </summary>
        public RightType SPELiquidManureRightType
        {
            get => GetValue(SPELiquidManureRightTypeProperty);
            set => SetValue(SPELiquidManureRightTypeProperty, value);
        }

        /// <summary>
        /// SPE Other Right Type.
        /// </summary>
        public RightType SPEOtherRightType
        {
            get => GetValue(SPEOtherRightTypeProperty);
            set => SetValue(SPEOtherRightTypeProperty, value);
        }

        /// <summary>
        /// SPE Manure Right Type.
        /// </summary>
        public RightType ExcludedSPEManureRightType
        {
            get => GetValue(ExcludedSPEManureRightTypeProperty);
            set => SetValue(ExcludedSPEManureRightTypeProperty, value);
        }

        /// <summary>
        /// SPE Liquid Manure Right Type.
        /// </summary>
        public RightType ExcludedSPELiquidManureRightType
        {
            get => GetValue(ExcludedSPELiquidManureRightTypeProperty);
            set => SetValue(ExcludedSPELiquidManureRightTypeProperty, value);
        }

        /// <summary>
        /// SPE Other Right Type.
        /// </summary>
        public RightType ExcludedSPEOtherRightType
        {
            get => GetValue(ExcludedSPEOtherRightTypeProperty);
            set => SetValue(ExcludedSPEOtherRightTypeProperty, value);
        }

        /// <summary>
        /// ZNT Override Visibility.
        /// </summary>
        public Visibility ZNTOverrideVisibility
        {
            get
            {
                // Visible only when function "95" grants some right other than None and
                // PlotSettings.IsZNTManaged is exactly 1; any other setting value collapses the
                // section.
                if (FunctionManager.Instance.GetFunction("95").RightType != RightType.None && PlotSettings.IsZNTManaged == 1)
                    return Visibility.Visible;

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// SurfaceWithUnit
        /// </summary>
        public string SurfaceWithUnit => ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.SurfaceWithUnit", this.PlotUnit.Symbol);

        /// <summary>
        /// SPE of ZNT zone label
        /// </summary>
        public string SPEZNTLabel
        {
            get => GetValue(SPEZNTLabelProperty);
            set => SetValue( SPEZNTLabelProperty, value);
        }

        /// <summary>
        /// Collection of PlotSPESpreadingSurface to display
        /// </summary>
        public List<ISPESpreadingSurfaceView> VisibleSPESpreadingSurfaces
        {
            get
            {
                // Starts from an empty list so the binding gets an empty collection rather than
                // null when there is no current item or no plot surfaces; which SPE surfaces are
                // shown is decided by SpeHelper.VisibleSpeSpreadingSurfaces from PlotSettings.
                var  speSurfaceView = new List<ISPESpreadingSurfaceView>();

                if (this.CurrentItems != null
                    && this.CurrentItems.CurrentItem != null
                    && this.CurrentItems.CurrentItem.PlotSurfaces != null)
                    speSurfaceView = SpeHelper.VisibleSpeSpreadingSurfaces(this.CurrentItems.CurrentItem.PlotSurfaces.PlotSPESpreadingSurfaces, PlotSettings).ToList();

                return speSurfaceView;
            }
        }

        /// <summary>
        /// Plot Surface ZNT Spreading Surfaces
        /// </summary>
        public List<PlotZNTSpreadingSurfaceView> VisibleZNTSpreadingSurfaces
        {
            get
            {
                // Every ZNT surface of the current plot is copied as is, with no filtering, into a
                // new list built on each read.
                var filteredZntSpreadingSurfaces = new List<PlotZNTSpreadingSurfaceView>();

                if (this.CurrentItems.CurrentItem != null
                    && this.CurrentItems.CurrentItem.PlotSurfaces != null)
                    foreach (PlotZNTSpreadingSurfaceView v in this.CurrentItems.CurrentItem.PlotSurfaces.PlotZNTSpreadingSurfaces)
                        filteredZntSpreadingSurfaces.Add(v);


                return filteredZntSpreadingSurfaces;
            }
        }

        public override void BeginUpdateMapObjectSurfacesLengths()
        {
            // While this flag is set, SPE changes still update the running totals but skip
            // InitializeTotalSurfaces, so a batch of map-driven surface changes does not recompute
            // totals once per surface.
            this._updatingMapObjectSurfacesLengths = true;
        }

        public override void EndUpdateMapObjectSurfacesLengths()
        {
            // The flag is cleared before recomputing so later single edits recompute again;
            // InitializeTotalSurfaces then runs once for the whole batch, which relies on a
            // matching Begin call having opened it.
            this._updatingMapObjectSurfacesLengths = false;

            this.InitializeTotalSurfaces();
        }

        /// <summary>
        /// Called when SPE is changing
        /// </summary>
        private void SpeSpreadingSurfaceProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<PlotSPESpreadingSurface, PlotSPESpreadingSurfaceView, decimal?> e)
        {
            // Validation only happens while surfaces are being calculated; otherwise any value is
            // accepted here.
            if (this._isSurfacesToCalculate)
            {
                // Lifted comparison on decimal?: a null proposed value compares false and passes,
                // while for example -5 adds an error on the SpreadingSurface property with the SPE
                // kind name as message parameter.
                if (e.ProposedValue < 0)
                {
                    string[] parameters = { e.EntityView.SPEKindName };
                    e.BusinessResult.EntitiesRef[e.EntityView.Entity].PropertiesRef["SpreadingSurface"].Violations.Add(
                        BusinessErrorKindsPV.EntityRef.EntityRefBase,
                        BusinessViolationLevel.Error,
                        "Core.Parcels.Plot.Message.NegativeSPEError", parameters);
                }
            }
        }

        /// <summary>
        /// Called when the SPE spreading surface has been modified
        /// </summary>
        /// <param name="sender">The Sender (Spe Spreading Surface) object</param>
        /// <param name="e">Event argument contains Current Value</param>
        private void SpeSpreadingSurfaceProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotSPESpreadingSurface, PlotSPESpreadingSurfaceView, decimal?> e)
        {
            // Only user edits that carry a value reach the helper; non-manual changes and cleared
            // values skip it.
            if (e.EntityView.IsManualModification && e.CurrentValue.HasValue)
            {
                var speSpreadingSurfaceView = e.EntityView;
                var plotView = e.EntityView.PlotSurfacesView.ParentView as PlotView;
                var value = e.CurrentValue;

                // Runs only for manual edits and before the totals are updated, so changes made by
                // this call are already on the view when the totals read SpreadingSurface.
                SpeSpreadingSurface.SpreadableSurfaceUserChanged(speSpreadingSurfaceView, plotView, value.Value);
            }

            if (this._isSurfacesToCalculate)
            {
                if (this.CurrentItems.CurrentItem != null)
                {
                    // The key is the property name prefixed with "SPE", so a property named
                    // SpreadingSurface is copied under "SPESpreadingSurface".
                    CopyPlotData(e.EntityView.PlotSurfacesView.ParentView as PlotView, "SPE" + e.Property.Name, e.CurrentValue);
                }

                // Running totals are kept only for crop plots; the surface view's Order picks
                // which of the three total pairs is adjusted.
                if ((e.EntityView.PlotSurfacesView.ParentView as PlotView).PlotCrop.PVPlotKind == PVPlotKinds.Crop)
                {
                    switch (e.EntityView.Order)
                    {
                        case 1: // Organic manure
                            // The total moves by the delta, e.g. total 10, old 3, new 5 gives 12.
                            // The Selected total subtracts the old value and adds the view's
                            // current SpreadingSurface, which can differ from CurrentValue after
                            // SpreadableSurfaceUserChanged ran. OldValue, CurrentValue and
                            // SpreadingSurface must all be non-null here, since .Value is read on
                            // each.
                            this.TotalSPEManure = this.TotalSPEManure + (e.CurrentValue.Value - e.OldValue.Value);
                            this.TotalSPEManureSelected = this.TotalSPEManureSelected - e.OldValue.Value + e.EntityView.SpreadingSurface.Value;
                            break;

                        case 2: // Liquid manure
                            this.TotalSPELiquidManure = this.TotalSPELiquidManure + (e.CurrentValue.Value - e.OldValue.Value);
                            this.TotalSPELiquidManureSelected = this.TotalSPELiquidManureSelected - e.OldValue.Value + e.EntityView.SpreadingSurface.Value;
                            break;

                        case 3: // Other manure
                            this.TotalSPEOther = this.TotalSPEOther + (e.CurrentValue.Value - e.OldValue.Value);
                            this.TotalSPEOtherSelected = this.TotalSPEOtherSelected - e.OldValue.Value + e.EntityView.SpreadingSurface.Value;
                            break;

                        // Orders other than 1, 2 and 3 leave every total unchanged.
                        default:
                            break;
                    }
                }

                // Inside a Begin/End batch the recompute is deferred to
                // EndUpdateMapObjectSurfacesLengths.
                if (!this._updatingMapObjectSurfacesLengths)
                {
                    this.InitializeTotalSurfaces();
                }
            }
        }

        /// <summary>
        /// Called when ZNT is changing
        /// </summary>
        private void ZntSpreadingSurfaceProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<PlotZNTSpreadingSurface, PlotZNTSpreadingSurfaceView, decimal?> e)
        {
            // Same rule as for SPE surfaces: only while calculating, a null value passes, and a
            // negative one adds an error naming the ZNT surface.
            if (this._isSurfacesToCalculate)
            {
                if (e.ProposedValue < 0)
                {
                    string[] parameters = { e.EntityView.Name };
                    e.BusinessResult.EntitiesRef[e.EntityView.Entity].PropertiesRef["SpreadingSurface"].Violations.Add(
                        BusinessErrorKindsPV.EntityRef.EntityRefBase,
                        BusinessViolationLevel.Error,
                        "Core.Parcels.Plot.Message.NegativeZNTError", parameters);
                }
            }
        }

        /// <summary>
        /// Called when the ZNT spreading surface has been modified
        /// </summary>
        /// <param name="sender">The Sender (ZNT Spreading Surface) object</param>
        /// <param name="e">Event argument contains Current Value</param>
        private void ZntSpreadingSurfaceProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotZNTSpreadingSurface, PlotZNTSpreadingSurfaceView, decimal?> e)
        {
            // Manual edits go to ZtSurfaceUserChanged; CurrentValue must hold a value here because
            // .Value is read without a HasValue check.
            if (e.EntityView.IsManualModification)
            {
                ZntSpreadingSurface.ZtSurfaceUserChanged(e.EntityView, e.CurrentValue.Value);
            }

            // ZNT edits only copy the value on; this handler keeps no running totals and does not
            // call InitializeTotalSurfaces.
            if (this._isSurfacesToCalculate)
            {
                if (this.CurrentItems.CurrentItem != null)
                {
                    // The plot is reached through two parent hops, surface view to
                    // PlotSurfacesView to PlotView; the key is "ZNT" plus the property name.
                    CopyPlotData((PlotView)((PlotSurfacesView)e.EntityView.ParentView).ParentView, "ZNT" + e.Property.Name, e.CurrentValue);
                }
            }
        }

        #endregion

        #region CadastralPlot

        /// <summary>
        /// Gets the right type of the Add PlotCadastral Plots By code class.
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.FarmGroupId")]
        public RightType AddPlotCadastralPlotsRightType
        {
            get
            {
                // Creation requires a current plot with a farm group id and a creation right on
                // function "181"; otherwise None. The DependOn attributes make bindings re-read
                // this when the position or FarmGroupId changes.
                if (this.CurrentItems != null
                    && this.CurrentItems.CurrentItem != null
                    && !this.CurrentItems.CurrentItem.FarmGroupId.IsNullOrEmpty()
                    && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "181"))
                    return RightType.Creation;

                return RightType.None;
            }
        }

        /// <summary>
        /// Gets the right type of the PlotCadastralPlots Grid class.
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.FarmGroupId")]
        public RightType GridPlotCadastralPlotsRightType
        {
            get
            {
                // The grid is editable when the current plot has a farm group id and read-only
                // Visualization otherwise, with no function right checked here.
                if (this.CurrentItems != null
                    && this.CurrentItems.CurrentItem != null
                    && !this.CurrentItems.CurrentItem.FarmGroupId.IsNullOrEmpty())
                    return RightType.Creation;

                return RightType.Visualization;
            }
        }

        /// <summary>
        /// Gets the right of the CadastralPlot Lookup.
        /// </summary>
        public static RightType CadastralPlotRightType
        {
            get
            {
                // Static and independent of the current plot: only the right on function "181"
                // decides, and anything other than None yields Creation.
                if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "181"))
                    return RightType.None;

                return RightType.Creation;
            }
        }

        /// <summary>
        /// Gets the Cadastral Plot Surface Header.
        /// </summary>
        public string HeaderCadastralPlotSurface =>
            ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.CadastralPlotSurface", CadastralPlotSurfaceLookupUnit.Symbol);

        /// <summary>
        /// Gets the Cadastral Plot Worked Area Header.
        /// </summary>
        public string HeaderCadastralPlotWorkedArea =>
            ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.CadastralPlotWorkedArea", CadastralPlotSurfaceLookupUnit.Symbol);

        /// <summary>
        /// Gives the format according  the UnitSettings of the item surface string.
        /// </summary>
        public string CadastralPlotSurfaceFormat
        {
            get
            {
                // Computed once and cached; if SurfaceFormat returns an empty string the check
                // fails again and it is recomputed on the next read.
                if (string.IsNullOrEmpty(this._cadastralPlotSurfaceFormat))
                    this._cadastralPlotSurfaceFormat =
                        ParcelRule.SurfaceFormat(this.UnitSettings, PlotKindSurfaceUnitType.CadastralPlot, true);

                return this._cadastralPlotSurfaceFormat;
            }
        }

        /// <summary>
        /// For the CadastralPlot, we have to generate LookupUnit according to InputPlotModule
        /// We need to generate LookupUnit for CadastralPlot  to display conversion
        /// We generate the lookup, with UnitSettings and unit of InputPlot
        /// </summary>
        public LookupUnit CadastralPlotSurfaceLookupUnit
        {
            get
            {
                // While UnitSettings is null the field stays null and null is returned, so
                // initialization is retried on a later read.
                if (this._cadastralPlotSurfaceLookupUnit == null)
                {
                    if (this.UnitSettings != null)
                    {
                        this.InitCadastralPlotSurfaceLookupUnit();
                    }
                }

                return this._cadastralPlotSurfaceLookupUnit;
            }
        }

        /// <summary>
        /// Gives the total of cadastral plots with workedArea.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.PlotCadastralPlots.Count")]
        [DependOn("CurrentItems.CurrentItem.PlotCadastralPlots[AnyItems].WorkedArea")]
        public string TotalPlotCadastralPlots
        {
            get
            {
                // Null worked areas are skipped, and a missing plot or collection gives 0. For
                // example 1.5, null and 2 sum to 3.5, which is then formatted with the cached
                // surface format in the current culture by building a "{0:format}" pattern.
                decimal total = 0;
                if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.PlotCadastralPlots != null)
                {
                    total = this.CurrentItems.CurrentItem.PlotCadastralPlots
                                  .Where(item => item.WorkedArea.HasValue)
                                  .Sum(item => item.WorkedArea.Value);
                }

                return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:" + this.CadastralPlotSurfaceFormat + "}", total);
            }
        }

        /// <summary>
        /// Loading Cadastral Plot on visible
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PlotCadastralPlotsProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<PlotView> e)
        {
          // Raised when the cadastral plot property becomes visible, so the data is loaded on
          // demand rather than with the plot.
          this.LoadPlotCadastralPlots(e.ParentView);
        }

        /// <summary>
        /// Loading plot cadastral plots
        /// </summary>
        /// <param name="plotview"></param>
        private void LoadPlotCadastralPlots(PlotView plotview)
        {
          // A non-null collection, even an empty one, marks the plot as already loaded and
          // prevents a second service call.
          if (plotview.Entity.PlotCadastralPlots != null)
          {
            return;
          }

          // Plots still being added are skipped, so their collection stays null and a later
          // visible event tries again.
          if (!plotview.IsAdding)
          {
            this.LoadPlotCadastralPlots(plotview.Entity);
          }
        }

        /// <summary>
        /// Loading plot cadastral plots
        /// </summary>
        /// <param name="plot"></param>
        private void LoadPlotCadastralPlots(Common.Parcels.Plot.Plot plot)
        {
          // Loads the plot's cadastral plot links by plot id; the result is checked before its
          // Value is used.
          BusinessResult<PlotCadastralPlotCollection> resultPlotCadastralPlot = ServiceModel.ServiceProviderHelper<IInputPlotService>.Instance.LoadPlotCadastralPlots(plot.Id);
          this.CheckBusinessResult(resultPlotCadastralPlot);
          LookupCadastralPlotDataProvider dataProvider = this.LookupCadastralPlotDataProvider;
          LookupCadastralPlotFilter filter = new LookupCadastralPlotFilter();
          // The link results give the ids, so the referenced cadastral plots, with their
          // dependants, can only be loaded into the lookup provider after the first call; the
          // HashSet collapses duplicate ids.
          filter.LoadingLevel = LoadingLevel.WithDependants;
          filter.IdsToLoad = new System.Collections.Generic.HashSet<System.Guid>(resultPlotCadastralPlot.Value.Select(item => item.CadastralPlot.Id));
          this.CheckBusinessResult(dataProvider.GetEntities(filter));
          // The collection is assigned only after both loads were checked, which also sets the
          // marker tested in LoadPlotCadastralPlots(PlotView); SaveLastMainPlot then receives the
          // plot with its cadastral plots.
          plot.PlotCadastralPlots = resultPlotCadastralPlot.Value;
          this.SaveLastMainPlot(plot);
        }

        #endregion CadastralPlot
    }
}
