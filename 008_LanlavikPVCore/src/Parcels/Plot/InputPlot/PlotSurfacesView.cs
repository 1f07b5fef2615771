using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Data;
using Lanlavik.Data;
using static Lanlavik.Math;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.ComponentModel;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot
{
    /// <summary>
    /// Class for PlotSurfaceView
    /// In this class, convert functions and list are defined to manage plot surface, spe sutfaces and zntspreading surfaces
    /// functions are defined too.
    /// </summary>
    public class PlotSurfacesView : EntityViewBase<PlotSurfaces>
    {
        /// <summary>
        /// This view property represents the decimal used for round value from this view.
        /// </summary>
        public static readonly ViewValueProperty<PlotSurfacesView, Int32> PlotSurfaceUnitDecimalNumberProperty =
            new ViewValueProperty<PlotSurfacesView, Int32>("PlotSurfaceUnitDecimalNumber");

        /// <summary>
        /// Gets or sets the plot surface unit decimal number.
        /// </summary>
		/// <value>the plot surface unit decimal number.</value>
		/// <remarks>This view property represents the decimal used for round value from this view.</remarks>
        public Int32 PlotSurfaceUnitDecimalNumber
        {
            get
			{
                return GetValue<Int32>(PlotSurfaceUnitDecimalNumberProperty);
            }
            set
			{
                SetValue<Int32>(PlotSurfaceUnitDecimalNumberProperty, value);
            }
        }

        /// <summary>
        /// This view property represents the unit of the plot surface.
        /// his property is not a entity property because it depends on the LookupUnitModule which manage a LookupUnit set.
        /// So we can't directly get the associated property from the BaseRefEnt.
        /// </summary>
        public static readonly ViewValueProperty<PlotSurfacesView, LookupUnit> PlotSurfaceUnitProperty =
            new ViewValueProperty<PlotSurfacesView, LookupUnit>("PlotSurfaceUnit");

        /// <summary>
        /// Gets or sets the plot surface unit.
        /// </summary>
		/// <value>the plot surface unit.</value>
        /// <remarks>This view property represents the unit of the plot surface.
		/// his property is not a entity property because it depends on the LookupUnitModule which manage a LookupUnit set.
		/// So we can't directly get the associated property from the BaseRefEnt.</remarks>
        public LookupUnit PlotSurfaceUnit
        {
            get
            {
                return GetValue<LookupUnit>(PlotSurfaceUnitProperty);
            }
            set
            {
                SetValue<LookupUnit>(PlotSurfaceUnitProperty, value);
            }
        }

		/// <summary>
        /// Gets the non spreading surface.
        /// </summary>
		/// <value>the non spreading surface.</value>
		/// <remarks>This view property represents surface not recorded in spe.</remarks>
        [DependOn(nameof(Surface))]
        [DependOn("PlotSPESpreadingSurfaces[AnyItems].SpreadingSurface")]
        public decimal NonSpreadingSurface
        {
            get
            {
                var plotSettings = SettingsManager.GetSettings<PlotSettings>();
                return !Surface.HasValue ? decimal.Zero : SpeHelper.NonSpreadingSurface(PlotSPESpreadingSurfaces, Surface.Value, plotSettings);
            }
        }

		/// <summary>
        /// Gets the converted non spreading surface.
        /// </summary>
		/// <value>the converted non spreading surface.</value>
		/// <remarks>This view property represents the surface (what remains in the parcel) converted in the selected
		/// plot surface unit.</remarks>
        [DependOn(nameof(Surface))]
        [DependOn("PlotSPESpreadingSurfaces[AnyItems].SpreadingSurface")]
        public decimal ConvertedNonSpreadingSurface
        {
            get
            {
                return GetConvertedSurface(NonSpreadingSurface) ?? decimal.Zero;
            }
        }

		/// <summary>
        /// Gets the copy of surface (for export calculations).
        /// </summary>
		/// <value>the copy of surface (for export calculations).</value>
		/// <remarks>This view property represents the surface copied to give a correct mapping with UI. It is used to put
		/// value in export.</remarks>
        [DependOn(nameof(Surface))]
        public decimal CopySurface
        {
            get
            {
                return ConvertedSurface ?? decimal.Zero;
            }
        }

        /// <summary>
        /// This view property represents the symbol of the unit of the plot surface unit id.
        /// It uses the manager to get the LookupUnit entity associated with SurfaceUnitId and then get the symbol of this LookUnit.
        /// </summary>
        [DependOn(nameof(SurfaceUnitId))]
        public string SurfaceUnitSymbol
        {
            get
            {
                LookupUnit lookupUnit = LookupUnitDataProvider.GetEntity(SurfaceUnitId);
                if (lookupUnit == null)
                {
                    return string.Empty;
                }
                return lookupUnit.Symbol;
            }
        }

        /// <summary>
        /// Get the symbol of the surface unit symbol.
        /// </summary>
        [DependOn(nameof(SurfaceUnitSymbol))]
        public string SurfaceWithUnit
        {
            get
            {
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.SurfaceWithUnit", SurfaceUnitSymbol);
            }
        }

        /// <summary>
        /// Get the symbol of the surface unit symbol.
        /// </summary>
        [DependOn(nameof(SurfaceUnitSymbol))]
        public decimal SurfaceUnitSymbolValue
        {
            get
            {
                var value = -1m;
                if (IsSameSurfaceUnitInGroup != null)
                {
                    if (IsSameSurfaceUnitInGroup.Value)
                    {
                        var surfaceToSet = 0;
                        ((InputPlotModule) Module).SurfaceUnitCodes.TryGetValue(SurfaceUnitId, out surfaceToSet);

                        if (_itemCountInGroup > 0)
                        {
                            value = (decimal) surfaceToSet / (decimal) _itemCountInGroup;
                        }
                    }
                }

                return value;
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="PlotSurfacesView"/> class.
        /// </summary>
        public PlotSurfacesView()
        {
            SurfaceUnitIdProperty.Changed += SurfaceUnitIdProperty_Changed;
        }

        /// <summary>
        /// Occurs when [surface unit id property changed].
        /// </summary>
		/// <param name="sender">The <see cref="UpdatablePropertyDescriptor{TEnt, TView, P}" /> instance containing the event data.</param>
		/// <param name="e">The <see cref="UpdatablePropertyChangedEventArgs{TView, TEnt, P}" /> instance containing the event data.</param>
        private void SurfaceUnitIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotSurfaces, PlotSurfacesView, Guid> e)
        {
            foreach (var speSpreadingSurface in PlotSPESpreadingSurfaces)
            {
                if (speSpreadingSurface.IsManaged != null)
                {
                    if (speSpreadingSurface.IsManaged.Value == 1)
                    {
                        speSpreadingSurface.BeginEdit();
                        speSpreadingSurface.SpreadingSurface = GetDomainSurface(speSpreadingSurface.ConvertedSpreadingSurface);
                        speSpreadingSurface.RefreshSpreadingSurface();
                    }
                }
            }

            foreach (var zntSpreadingSurface in PlotZNTSpreadingSurfaces)
            {
                zntSpreadingSurface.BeginEdit();
                zntSpreadingSurface.SpreadingSurface = GetDomainSurface(zntSpreadingSurface.ConvertedSpreadingSurface);
                zntSpreadingSurface.RefreshSpreadingSurface();
            }
            ((InputPlotModule) Module).ReinitializeIsSameSurfaceUnitInGroup();
            RaisePropertyChanged(nameof(Surface)); // update ConvertedSurface
            ((InputPlotModule) Module).InitGroupDataTotals();
        }

		/// <summary>
        /// Determines whether any spe is calculated.
        /// </summary>
		/// <returns>result.</returns>
		/// <remarks>
        /// If at leat one calculated spread zone equal 1 it return true.
        /// else false
        /// </remarks>
        public bool HaveAnySpeCalculated()
        {
            return SpeHelper.HaveAnySpeCalculated(PlotSPESpreadingSurfaces);
        }

		/// <summary>
        /// Determines whether in this surface contains Plan surface or same as Surface.
        /// </summary>
		/// <returns>result.</returns>
		/// <remarks>
        /// If plan surface is equal with surface return true
        /// else false
        /// </remarks>
        public bool IsPlanSurfaceEqualSurface()
        {
            int decimalNumber = PlotSurfaceUnitDecimalNumber;
            return Surface.HasValue && decimal.Round(Surface.Value, decimalNumber) == decimal.Round(PlanSurface.Value, decimalNumber);
        }

        /// <summary>
        /// Gets or sets the converted plan surface.
        /// </summary>
		/// <value>the converted plan surface.</value>
		/// <remarks>
		/// This view property represents the plan surface converted in the selected plot surface unit.
		/// It uses the TryConvert function of the PlotSurfaceUnit
		/// to convert the value from SurfaceUnitCode to  PlotSurfaceUnitCode.
		/// It calls the property Surface so it needs one of the dependant
		/// properties of Surface to refresh the value.
		/// </remarks>
        [DependOn(nameof(PlanSurface))]
        [DependOn(nameof(SurfaceUnitId))]
        public decimal? ConvertedPlanSurface
        {
            // Get converted plan surface from the domain value
            get
            {
                return GetConvertedSurface(PlanSurface);
            }
            // Set the domain value from converted plan surface
            set
            {
                this.PlanSurface = GetDomainSurface(value);
            }
        }
        [DependOn(nameof(PlanSurface))]
        [DependOn(nameof(SurfaceUnitId))]
        [DependOn(nameof(PlotSurfaceUnitDecimalNumber))]
        public decimal? ConvertedRoundedPlanSurface
        {
            // Get converted plan surface from the domain value
            get
            {
                return (this.PlanSurface == null) ? (decimal?)null : Round(RoundKind.Normal, ConvertedPlanSurface.Value, PlotSurfaceUnitDecimalNumber);
            }
        }

        /// <summary>
        /// Gets or sets the converted surface.
        /// </summary>
        /// <value>the converted surface.</value>
        /// <remarks>
        /// This view property represents the surface converted in the selected plot surface unit.
        /// It uses the TryConvert function of the PlotSurfaceUnit
        /// to convert the value from SurfaceUnitCode to  PlotSurfaceUnitCode.
        /// It calls the property Surface so it needs one of the dependent
        /// properties of Surface to refresh the value.
        /// </remarks>
        [DependOn(nameof(Surface))]
        [DependOn(nameof(SurfaceUnitId))]
        [DependOn("PlotSurfaceUnit.Id")]
        public decimal? ConvertedSurface
        {
            // Get converted surface from the domain value
            get
            {
                return GetConvertedSurface(Surface);
            }
            // Set the domain value from converted surface
            set
            {
                ClearSurfaceError();
                Surface = GetDomainSurface(value);
            }
        }

        private void ClearSurfaceError()
        {
            PropertiesViolations.Clear();
        }

        /// <summary>
        /// Gets the converted rounded surface.
        /// </summary>
        /// <value>the converted rounded surface.</value>
        /// <remarks>This view property represents the surface (gotten from ConvertedSurface) rounded with the
        /// precision of surface unit decimal number.</remarks>
        [DependOn(nameof(Surface))]
        [DependOn(nameof(SurfaceUnitId))]
        [DependOn(nameof(PlotSurfaceUnitDecimalNumber))]
        public decimal? ConvertedRoundedSurface
        {
            // Get converted rounded surface from the domain value
            get
            {
                return (this.Surface == null) ? (decimal?)null : Round(RoundKind.Normal, ConvertedSurface.Value, PlotSurfaceUnitDecimalNumber);
            }
            // Set the domain value from converted rounded surface
            set
            {
                ClearSurfaceError();
                Surface = GetDomainSurface(value);
            }
        }

        public decimal? GetConvertedSurface(decimal? surface)
        {
            if (PlotSurfaceUnit != null)
            {
                LookupUnit fromSurfaceUnitCode = PlotSurfaceUnit;
                LookupUnit toSurfaceUnitCode = LookupUnitDataProvider.GetEntity(SurfaceUnitId);
                decimal? convertedValue = PlotRule.ConvertPlotSurface(surface, fromSurfaceUnitCode, toSurfaceUnitCode);
                if (convertedValue != null)
                {
                    return convertedValue.Value;
                }
            }

            return surface;
        }

        public decimal GetDomainSurface(decimal? surface)
        {
            if (PlotSurfaceUnit != null)
            {
                LookupUnit fromSurfaceUnitCode = LookupUnitDataProvider.GetEntity(SurfaceUnitId);
                LookupUnit toSurfaceUnitCode = PlotSurfaceUnit;
                decimal? convertedValue = PlotRule.ConvertPlotSurface(surface, fromSurfaceUnitCode, toSurfaceUnitCode);
                if (convertedValue != null)
                {
                    return convertedValue.Value;
                }
            }

            return surface ?? decimal.Zero;
        }

        /// <summary>
        /// Gets the rounded non spreading surface.
        /// </summary>
        /// <value>the rounded non spreading surface.</value>
        /// <remarks>This view property represents the non spreading surface (gotten from NonSpreadingSurface)
        /// rounded with the decimal number.</remarks>
        [DependOn(nameof(NonSpreadingSurface))]
        [DependOn(nameof(SurfaceUnitId))]
        [DependOn(nameof(PlotSurfaceUnitDecimalNumber))]
        public decimal? RoundedNonSpreadingSurface
        {
            get
            {
                return Round(RoundKind.Normal, NonSpreadingSurface, PlotSurfaceUnitDecimalNumber);
            }
        }

        [DependOn(nameof(NonSpreadingSurface))]
        [DependOn(nameof(SurfaceUnitId))]
        [DependOn(nameof(PlotSurfaceUnitDecimalNumber))]
        public decimal? ConvertedRoundedNonSpreadingSurface
        {
            get
            {
                return Round(RoundKind.Normal, ConvertedNonSpreadingSurface, PlotSurfaceUnitDecimalNumber);
            }
        }


        [DependOn(nameof(Surface))]
        [DependOn(nameof(SurfaceUnitId))]
        public decimal? SurfaceForGroup
        {
            // Get converted surface from the domain value
            get
            {
                if (IsSameSurfaceUnitInGroup != null)
                {
                    if (IsSameSurfaceUnitInGroup.Value)
                    {
                        return ConvertedSurface;
                    }
                }

                return Surface;
            }
        }

        [DependOn(nameof(PlanSurface))]
        [DependOn(nameof(SurfaceUnitId))]
        public decimal? PlanSurfaceForGroup
        {
            // Get converted plan surface from the domain value
            get
            {
                if (IsSameSurfaceUnitInGroup != null)
                {
                    if (IsSameSurfaceUnitInGroup.Value)
                    {
                        return ConvertedPlanSurface;
                    }
                }

                return PlanSurface;
            }
        }

        /// <summary>
        /// Gets the non spreading surface for group.
        /// </summary>
        /// <value>The non spreading surface for group.</value>
        [DependOn(nameof(NonSpreadingSurface))]
        [DependOn(nameof(SurfaceUnitId))]
        public decimal? NonSpreadingSurfaceForGroup
        {
            get
            {
                if (IsSameSurfaceUnitInGroup != null)
                {
                    if (IsSameSurfaceUnitInGroup.Value)
                    {
                        return ConvertedNonSpreadingSurface;
                    }
                }

                return NonSpreadingSurface;
            }
        }

        private int _itemCountInGroup;
        private bool? _isSameSurfaceUnitInGroup;

        public void ReinitializeIsSameSurfaceUnitInGroup()
        {
            _isSameSurfaceUnitInGroup = null;
        }

        public bool? IsSameSurfaceUnitInGroup
        {
            get
            {
                if (_isSameSurfaceUnitInGroup != null)
                {
                    return _isSameSurfaceUnitInGroup;
                }

                ObservableCollection<object> availableGroups = GetAvailableGroups(((InputPlotModule) Module).CurrentItems.Groups);
                CollectionViewGroup cvgMachine = null;
                foreach (CollectionViewGroup cvg in availableGroups)
                {
                    if ((cvg.Items.Count == 0) || !(cvg.Items[0] is PlotView))
                    {
                        _isSameSurfaceUnitInGroup = null;
                        break;
                    }

                    foreach (var obj in cvg.Items)
                    {
                        if (((PlotView) obj).Id == (((PlotView) ParentView).Id))
                        {
                            cvgMachine = cvg;
                            _itemCountInGroup = cvg.ItemCount;
                            break;
                        }
                    }

                    if (cvgMachine != null)
                    {
                        break;
                    }
                }

                if (cvgMachine != null)
                {
                    _isSameSurfaceUnitInGroup = true;
                    foreach (var obj in cvgMachine.Items)
                    {
                        if (((PlotView) obj).PlotSurfaces.SurfaceUnitId != SurfaceUnitId)
                        {
                            _isSameSurfaceUnitInGroup = false;
                            break;

                        }
                    }
                }

                return _isSameSurfaceUnitInGroup;
            }
        }

        private static ObservableCollection<object> GetAvailableGroups(ReadOnlyObservableCollection<object> groups)
        {
            ObservableCollection<object> availableGroup = new ObservableCollection<object>();
            if (groups != null)
            {
                foreach (object group in groups)
                {
                    if (group is CollectionViewGroup)
                    {
                        availableGroup.Add(group);
                    }
                }
            }

            return availableGroup;
        }



        private LookupUnitDataProvider _lookupUnitDataProvider;
        /// <summary>
        /// To Get the LookupUnitDataProvider to enable all action with LookupUnits (convert for example)
        /// </summary>
        public LookupUnitDataProvider LookupUnitDataProvider
        {
            get
            {
                if (_lookupUnitDataProvider == null)
                {
                    _lookupUnitDataProvider = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
                }

                return _lookupUnitDataProvider;
            }
        }




        /// <summary>
        /// This view property represents the total surface of the plot.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotSurfaces, PlotSurfacesView, System.Nullable<decimal>> SurfaceProperty;
        /// <summary>
        /// Gets or sets the surface.
        /// </summary>
        /// <value>the surface.</value>
        /// <remarks>This view property represents the total surface of the plot.</remarks>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> Surface
        {
            get
            {
                return GetValue<System.Nullable<decimal>>(SurfaceProperty);
            }
            set
            {
                SetValue<System.Nullable<decimal>>(SurfaceProperty, value);
            }
        }
        /// <summary>
        /// This view property represents the plan surface of the plot.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotSurfaces, PlotSurfacesView, System.Nullable<decimal>> PlanSurfaceProperty;
        /// <summary>
        /// Gets or sets the plan surface.
        /// </summary>
        /// <value>the plan surface.</value>
        /// <remarks>This view property represents the plan surface of the plot.</remarks>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> PlanSurface
        {
            get
            {
                return GetValue<System.Nullable<decimal>>(PlanSurfaceProperty);
            }
            set
            {
                SetValue<System.Nullable<decimal>>(PlanSurfaceProperty, value);
            }
        }
        /// <summary>
        /// This view property represents the list of zones on which the ZNT will be calculated.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<PlotSurfaces, PlotSurfacesView, PlotZNTSpreadingSurface, PlotZNTSpreadingSurfaceView> PlotZNTSpreadingSurfacesProperty;
        /// <summary>
        /// Gets the plot zntspreading surfaces.
        /// </summary>
        /// <value>the plot zntspreading surfaces.</value>
        /// <remarks>This view property represents the list of zones on which the ZNT will be calculated.</remarks>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.Windows.Data.ListView<PlotZNTSpreadingSurfaceView> PlotZNTSpreadingSurfaces
        {
            get
            {
                return GetValue<Lanlavik.Windows.Data.ListView<PlotZNTSpreadingSurfaceView>>(PlotZNTSpreadingSurfacesProperty);
            }
        }
        /// <summary>
        /// This view property represents the list of zones on which the spe will be calculated.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<PlotSurfaces, PlotSurfacesView, PlotSPESpreadingSurface, PlotSPESpreadingSurfaceView> PlotSPESpreadingSurfacesProperty;
        /// <summary>
        /// Gets the plot spespreading surfaces.
        /// </summary>
        /// <value>the plot spespreading surfaces.</value>
        /// <remarks>This view property represents the list of zones on which the spe will be calculated.</remarks>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.Windows.Data.ListView<PlotSPESpreadingSurfaceView> PlotSPESpreadingSurfaces
        {
            get
            {
                return GetValue<Lanlavik.Windows.Data.ListView<PlotSPESpreadingSurfaceView>>(PlotSPESpreadingSurfacesProperty);
            }
        }
        /// <summary>
        /// This property manage the surface unit.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotSurfaces, PlotSurfacesView, System.Guid> SurfaceUnitIdProperty;
        /// <summary>
        /// Gets or sets the surface unit identifier.
        /// </summary>
        /// <value>the surface unit identifier.</value>
        /// <remarks>This property manage the surface unit.</remarks>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid SurfaceUnitId
        {
            get
            {
                return GetValue<System.Guid>(SurfaceUnitIdProperty);
            }
            set
            {
                SetValue<System.Guid>(SurfaceUnitIdProperty, value);
            }
        }
        /// <summary>
        /// This property manage the reduction for aqua.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotSurfaces, PlotSurfacesView, ZNTReductionAqua> ZntReductionAquaProperty;
        /// <summary>
        /// Gets or sets the znt reduction aqua.
        /// </summary>
        /// <value>the znt reduction aqua.</value>
        /// <remarks>This property manage the reduction for aqua.</remarks>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ZNTReductionAqua ZntReductionAqua
        {
            get
            {
                return GetValue<ZNTReductionAqua>(ZntReductionAquaProperty);
            }
            set
            {
                SetValue<ZNTReductionAqua>(ZntReductionAquaProperty, value);
            }
        }
        /// <summary>
        /// This property manage the reduction for resident.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotSurfaces, PlotSurfacesView, ZNTReductionResident> ZntReductionResidentProperty;
        /// <summary>
        /// Gets or sets the znt reduction resident.
        /// </summary>
        /// <value>the znt reduction resident.</value>
        /// <remarks>This property manage the reduction for resident.</remarks>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ZNTReductionResident ZntReductionResident
        {
            get
            {
                return GetValue<ZNTReductionResident>(ZntReductionResidentProperty);
            }
            set
            {
                SetValue<ZNTReductionResident>(ZntReductionResidentProperty, value);
            }
        }
        /// <summary>
        /// This property contains boolean indicating if the znt was computed with snas.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotSurfaces, PlotSurfacesView, System.Nullable<bool>> ZNTComputedWithSnasProperty;
        /// <summary>
        /// Gets or sets the znt computed with snas.
        /// </summary>
        /// <value>the znt computed with snas.</value>
        /// <remarks>This property contains boolean indicating if the znt was computed with snas.</remarks>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> ZNTComputedWithSnas
        {
            get
            {
                return GetValue<System.Nullable<bool>>(ZNTComputedWithSnasProperty);
            }
            set
            {
                SetValue<System.Nullable<bool>>(ZNTComputedWithSnasProperty, value);
            }
        }
        /// <summary>
        /// This property contains all the view properties of the series.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<PlotSurfaces, PlotSurfacesView> PlotSurfacesViewInstance;
        /// <summary>
        /// This static constructor initializes the view properties.
        /// </summary>
        static PlotSurfacesView()
        {
            PlotSurfacesViewInstance = new EntityInstanceProperty<PlotSurfaces, PlotSurfacesView>();
            SurfaceProperty = new EntityValueProperty<PlotSurfaces, PlotSurfacesView, System.Nullable<decimal>>("Surface");
            PlanSurfaceProperty = new EntityValueProperty<PlotSurfaces, PlotSurfacesView, System.Nullable<decimal>>("PlanSurface");
            PlotZNTSpreadingSurfacesProperty = new EntityListProperty<PlotSurfaces, PlotSurfacesView, PlotZNTSpreadingSurface, PlotZNTSpreadingSurfaceView>("PlotZNTSpreadingSurfaces");
            PlotSPESpreadingSurfacesProperty = new EntityListProperty<PlotSurfaces, PlotSurfacesView, PlotSPESpreadingSurface, PlotSPESpreadingSurfaceView>("PlotSPESpreadingSurfaces");
            SurfaceUnitIdProperty = new EntityValueProperty<PlotSurfaces, PlotSurfacesView, System.Guid>("SurfaceUnitId");
            ZntReductionAquaProperty = new EntityValueProperty<PlotSurfaces, PlotSurfacesView, ZNTReductionAqua>("ZntReductionAqua");
            ZntReductionResidentProperty = new EntityValueProperty<PlotSurfaces, PlotSurfacesView, ZNTReductionResident>("ZntReductionResident");
            ZNTComputedWithSnasProperty = new EntityValueProperty<PlotSurfaces, PlotSurfacesView, System.Nullable<bool>>("ZNTComputedWithSnas");
            SurfaceProperty.MinValue = 0;
        }
    }
}
