using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Action.InputAction
{
    /// <summary>
    /// View of one plot of the action being entered (a row of its plot grid): the plot, its worked surface (shown in
    /// the action's surface unit), its growth stage, and the buffer zone (ZNT) warning the phyto diagnosis gives it,
    /// with the workable surface the worked surface may be brought back to.
    /// </summary>
    public class ActionPlotView : ActionSupportView<ActionPlot>
    {
        /// <summary>The action this plot belongs to.</summary>
        public ActionView Parent => ParentView as ActionView;

        public static readonly EntityInstanceProperty<ActionPlot, ActionPlotView> ActionPlotViewInstance = new EntityInstanceProperty<ActionPlot, ActionPlotView>();

        #region Entity values

        public Guid ActionId
        {
            get { return GetValue(ActionIdProperty); }
            set { SetValue(ActionIdProperty, value); }
        }
        public static readonly EntityValueProperty<ActionPlot, ActionPlotView, Guid> ActionIdProperty = new EntityValueProperty<ActionPlot, ActionPlotView, Guid>("ActionId");

        public Guid PlotId
        {
            get { return GetValue(PlotIdProperty); }
            set { SetValue(PlotIdProperty, value); }
        }
        public static readonly EntityValueProperty<ActionPlot, ActionPlotView, Guid> PlotIdProperty = new EntityValueProperty<ActionPlot, ActionPlotView, Guid>("PlotId");

        /// <summary>The farm of the plot.</summary>
        public Guid FarmId
        {
            get { return GetValue(FarmIdProperty); }
            set { SetValue(FarmIdProperty, value); }
        }
        public static readonly EntityValueProperty<ActionPlot, ActionPlotView, Guid> FarmIdProperty = new EntityValueProperty<ActionPlot, ActionPlotView, Guid>("FarmId");

        /// <summary>The worked surface, in the plot surface unit of the domain.</summary>
        public decimal? WorkedSurface
        {
            get { return GetValue(WorkedSurfaceProperty); }
            set { SetValue(WorkedSurfaceProperty, value); }
        }
        public static readonly EntityValueProperty<ActionPlot, ActionPlotView, decimal?> WorkedSurfaceProperty = new EntityValueProperty<ActionPlot, ActionPlotView, decimal?>("WorkedSurface");

        public Guid SurfaceKindId
        {
            get { return GetValue(SurfaceKindIdProperty); }
            set { SetValue(SurfaceKindIdProperty, value); }
        }
        public static readonly EntityValueProperty<ActionPlot, ActionPlotView, Guid> SurfaceKindIdProperty = new EntityValueProperty<ActionPlot, ActionPlotView, Guid>("SurfaceKindId");

        public EntityKey PlotSurfaceId
        {
            get { return GetValue(PlotSurfaceIdProperty); }
            set { SetValue(PlotSurfaceIdProperty, value); }
        }
        public static readonly EntityValueProperty<ActionPlot, ActionPlotView, EntityKey> PlotSurfaceIdProperty = new EntityValueProperty<ActionPlot, ActionPlotView, EntityKey>("PlotSurfaceId");

        public Guid? GrowthStageId
        {
            get { return GetValue(GrowthStageIdProperty); }
            set { SetValue(GrowthStageIdProperty, value); }
        }
        public static readonly EntityValueProperty<ActionPlot, ActionPlotView, Guid?> GrowthStageIdProperty = new EntityValueProperty<ActionPlot, ActionPlotView, Guid?>("GrowthStageId");

        public Guid? SPEKindId
        {
            get { return GetValue(SPEKindIdProperty); }
            set { SetValue(SPEKindIdProperty, value); }
        }
        public static readonly EntityValueProperty<ActionPlot, ActionPlotView, Guid?> SPEKindIdProperty = new EntityValueProperty<ActionPlot, ActionPlotView, Guid?>("SPEKindId");

        public Guid? ZNTKindId
        {
            get { return GetValue(ZNTKindIdProperty); }
            set { SetValue(ZNTKindIdProperty, value); }
        }
        public static readonly EntityValueProperty<ActionPlot, ActionPlotView, Guid?> ZNTKindIdProperty = new EntityValueProperty<ActionPlot, ActionPlotView, Guid?>("ZNTKindId");

        public string Comment
        {
            get { return GetValue(CommentProperty); }
            set { SetValue(CommentProperty, value); }
        }
        public static readonly EntityValueProperty<ActionPlot, ActionPlotView, string> CommentProperty = new EntityValueProperty<ActionPlot, ActionPlotView, string>("Comment");

        #endregion

        #region Buffer zone (ZNT) warning

        /// <summary>The phyto diagnosis found the worked surface larger than what the buffer zones leave workable.</summary>
        public bool? HasZNTWarning
        {
            get { return GetValue(HasZNTWarningProperty); }
            set { SetValue(HasZNTWarningProperty, value); }
        }
        public static readonly ViewValueProperty<ActionPlotView, bool?> HasZNTWarningProperty = new ViewValueProperty<ActionPlotView, bool?>("HasZNTWarning");

        /// <summary>The surface the buffer zones leave workable (in the plot surface unit of the domain), given by the diagnosis.</summary>
        public decimal? WorkableSurfaceZNTWarning
        {
            get { return GetValue(WorkableSurfaceZNTWarningProperty); }
            set { SetValue(WorkableSurfaceZNTWarningProperty, value); }
        }
        public static readonly ViewValueProperty<ActionPlotView, decimal?> WorkableSurfaceZNTWarningProperty = new ViewValueProperty<ActionPlotView, decimal?>("WorkableSurfaceZNTWarning");

        /// <summary>
        /// The worked surface may be brought back to the workable surface (its refresh button is usable) while the
        /// plot carries a buffer zone warning with a workable surface.
        /// </summary>
        [DependOn("HasZNTWarning")]
        [DependOn("WorkableSurfaceZNTWarning")]
        public RightType WorkedSurfaceRefreshRightType
            => HasZNTWarning.GetValueOrDefault() && WorkableSurfaceZNTWarning.HasValue ? RightType.FullAccess : RightType.None;

        /// <summary>The specification diagnosis state of the plot (as the action's, per plot).</summary>
        public Lanlavik.PV.Common.Diagnosis.SpecificationAPIResult SpecificationAlertKind
        {
            get { return GetValue(SpecificationAlertKindProperty); }
            set { SetValue(SpecificationAlertKindProperty, value); }
        }
        public static readonly ViewValueProperty<ActionPlotView, Lanlavik.PV.Common.Diagnosis.SpecificationAPIResult> SpecificationAlertKindProperty = new ViewValueProperty<ActionPlotView, Lanlavik.PV.Common.Diagnosis.SpecificationAPIResult>("SpecificationAlertKind");

        /// <summary>
        /// Whether the ferti ceiling cell of the plot is entered: mandatory for an irrigation or a spreading (as the
        /// module's ferti ceiling column), forbidden otherwise; set by <see cref="CalcFertiCeilingCellRightType"/>.
        /// </summary>
        public RightType FertiCeilingCellRightType
        {
            get { return GetValue(FertiCeilingCellRightTypeProperty); }
            set { SetValue(FertiCeilingCellRightTypeProperty, value); }
        }
        public static readonly ViewValueProperty<ActionPlotView, RightType> FertiCeilingCellRightTypeProperty = new ViewValueProperty<ActionPlotView, RightType>("FertiCeilingCellRightType", RightType.Forbidden);

        /// <summary>Sets the ferti ceiling cell's right from the operation kinds of the action.</summary>
        public void CalcFertiCeilingCellRightType(Lanlavik.PV.Common.List.Operation.OperationKinds operationKinds)
        {
            FertiCeilingCellRightType = operationKinds == Lanlavik.PV.Common.List.Operation.OperationKinds.Irrigation || operationKinds == Lanlavik.PV.Common.List.Operation.OperationKinds.Epandage
                ? RightType.Mandatory
                : RightType.Forbidden;
        }

        /// <summary>A flag flipped to mark the plot modified (and so its action) without changing a value.</summary>
        public bool SimulateEditing
        {
            get { return GetValue(SimulateEditingProperty); }
            set { SetValue(SimulateEditingProperty, value); }
        }
        public static readonly EntityValueProperty<ActionPlot, ActionPlotView, bool> SimulateEditingProperty = new EntityValueProperty<ActionPlot, ActionPlotView, bool>("SimulateEditing");

        #endregion

        #region Shown values

        /// <summary>
        /// The worked surface in the surface unit of the action (the plot's own unit for a sowing, planting, harvest or
        /// destruction, else the domain's); set, it is stored back in the domain's unit.
        /// </summary>
        [DependOn("WorkedSurface")]
        public decimal? ConvertedWorkedSurface
        {
            get
            {
                ActionView actionView = Parent;
                if (actionView == null || !WorkedSurface.HasValue)
                {
                    return WorkedSurface;
                }
                return actionView.GetConvertedSurface(WorkedSurface.Value);
            }
            set
            {
                ActionView actionView = Parent;
                WorkedSurface = actionView == null || !value.HasValue ? value : actionView.GetDomainSurface(value.Value);
            }
        }

        /// <summary>Shows the worked surface again in the action's surface unit (after that unit changed).</summary>
        public void RefreshConvertedWorkedSurface()
        {
            RaisePropertyChanged(nameof(ConvertedWorkedSurface));
        }

        /// <summary>
        /// The crop of the plot: the plot's own, or for an advised action the crop of its fertilization plot (empty when
        /// it has none).
        /// </summary>
        [DependOn("PlotId")]
        public string CropLabel
        {
            get
            {
                if (Module == null || PlotId == Guid.Empty)
                {
                    return string.Empty;
                }
                LookupPlot lookupPlot = Module.InstanceFor(Parcels.Plot.LookupPlotDataProvider.Description).GetEntity(PlotId);
                if (lookupPlot == null)
                {
                    return string.Empty;
                }
                if (Parent == null || !Parent.IsAdvised)
                {
                    return lookupPlot.CropName;
                }
                return lookupPlot.FertiDescription == null ? string.Empty : lookupPlot.FertiDescription.FertiPlotCropName;
            }
        }

        /// <summary>
        /// The id of the crop of the plot: the plot's own, or for an advised action the crop of its fertilization plot
        /// (empty when it has none, or when the plot is not known).
        /// </summary>
        [DependOn("PlotId")]
        public Guid CropId
        {
            get
            {
                if (Module == null || PlotId == Guid.Empty)
                {
                    return Guid.Empty;
                }
                LookupPlot lookupPlot = Module.InstanceFor(Parcels.Plot.LookupPlotDataProvider.Description).GetEntity(PlotId);
                if (lookupPlot == null)
                {
                    return Guid.Empty;
                }
                if (Parent == null || !Parent.IsAdvised)
                {
                    return lookupPlot.CropId;
                }
                return lookupPlot.FertiDescription == null ? Guid.Empty : lookupPlot.FertiDescription.FertiPlotCropId;
            }
        }

        /// <summary>The kind of the plot (undersowing...), from its lookup (none when the plot is not known).</summary>
        [DependOn("PlotId")]
        public PVPlotKinds PVPlotKind
        {
            get
            {
                if (Module == null || PlotId == Guid.Empty)
                {
                    return default(PVPlotKinds);
                }
                LookupPlot lookupPlot = Module.InstanceFor(Parcels.Plot.LookupPlotDataProvider.Description).GetEntity(PlotId);
                return lookupPlot == null ? default(PVPlotKinds) : (PVPlotKinds)lookupPlot.PVPlotKindId;
            }
        }

        /// <summary>The plot settings (which SPE and buffer zone surfaces are managed).</summary>
        public Lanlavik.PV.Common.Settings.PlotSettings PlotSettings => Lanlavik.PV.Core.Settings.SettingsManager.GetSettings<Lanlavik.PV.Common.Settings.PlotSettings>();

        /// <summary>The format of a worked surface shown with all its decimals (the unit settings' worked surface kind).</summary>
        public string AllDecimalsSurfaceFormat =>
            Lanlavik.PV.Core.Settings.SettingsManager.GetSettings<Lanlavik.PV.Common.Settings.UnitSettings>().SurfaceFormat(Lanlavik.PV.Common.Parcels.PlotKindSurfaceUnitType.WorkedSurfaceKind, true);

        /// <summary>Shows the crop again (after the action's status changed between advised and not).</summary>
        public void RefreshCropLabel()
        {
            RaisePropertyChanged(nameof(CropLabel));
        }

        /// <summary>
        /// The surface kind must be given when the operation of the action names one (the kinds offered to the plot are
        /// then those of the operation).
        /// </summary>
        public bool IsSurfaceKindRequiredField()
        {
            ActionView actionView = Parent;
            if (actionView?.ActionDescription == null || Module == null)
            {
                return false;
            }
            Lanlavik.PV.Common.List.Operation.LookupOperation lookupOperation = Module.InstanceFor(List.Operation.LookupOperationDataProvider.Description).GetEntity(actionView.ActionDescription.OperationId);
            return lookupOperation != null && lookupOperation.SurfaceKindId != Guid.Empty;
        }

        #endregion
    }
}
