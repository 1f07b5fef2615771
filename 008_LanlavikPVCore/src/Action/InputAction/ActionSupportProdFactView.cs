/*
 * Provides the shared view model for one support entry of an action, holding its ids, quantity,
 * ratio and supply drench ratio through static property descriptors read and written with GetValue
 * and SetValue. The action and its plots are not held directly: every lookup goes up through the
 * parent view's IActionDependencyInfo, and the plot's converted worked surface links Quantity and
 * Ratio through UpdateRatio and UpdateQuantity. SupplyDrenchRatio and Ratio are converted into
 * each other through the action's DrenchVolumeByHa. A static handler on instance initialization
 * recomputes the ratios for entries that were not just inserted, and subclasses can replace
 * Quantity, Ratio, the update methods or ConversionFactor.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Core.Action.InputAction
{
    /// <summary>
    /// TEntityView is the concrete subclass itself, so the static descriptors below are typed per
    /// subclass; implementing IActionDependencyInfo lets nested child views resolve the action and
    /// plots through this view.
    /// </summary>
    public class ActionSupportProdFactView<TEntity, TEntityView> : EntityViewBase<TEntity>, IActionDependencyInfo
        where TEntity : ActionSupportProdFact
        where TEntityView : ActionSupportProdFactView<TEntity, TEntityView>
    {
        #region Properties descriptions

        /// <summary>
        /// ActionSupportProdFact instance property
        /// </summary>
        public static readonly EntityInstanceProperty<TEntity, TEntityView> ActionSupportProdFactViewInstance = new EntityInstanceProperty<TEntity, TEntityView>();

        /// <summary>
        ///  ActionSupportProdFactId property
        /// </summary>
        public static readonly EntityValueProperty<TEntity, TEntityView, Guid> ActionSupportProdFactIdProperty = new EntityValueProperty<TEntity, TEntityView, Guid>("ActionSupportProdFactId");

        /// <summary>
        ///  ProdFactId property
        /// </summary>
        public static readonly EntityValueProperty<TEntity, TEntityView, Guid> ProdFactIdProperty = new EntityValueProperty<TEntity, TEntityView, Guid>(nameof(ProdFactId));

        /// <summary>
        /// Quantity property
        /// </summary>
        public static readonly EntityValueProperty<TEntity, TEntityView, decimal> QuantityProperty = new EntityValueProperty<TEntity, TEntityView, decimal>(nameof(Quantity));

        /// <summary>
        /// Ratio property
        /// </summary>
        public static ViewValueProperty<TEntity, TEntityView, decimal> RatioProperty = new ViewValueProperty<TEntity, TEntityView, decimal>(nameof(Ratio));

        /// <summary>
        /// SupplyDrenchRatio property
        /// </summary>
        public static ViewValueProperty<TEntity, TEntityView, decimal> SupplyDrenchRatioProperty = new ViewValueProperty<TEntity, TEntityView, decimal>(nameof(SupplyDrenchRatio));

        /// <summary>
        /// SupportId property
        /// </summary>
        public static readonly EntityValueProperty<TEntity, TEntityView, Guid> SupportIdProperty = new EntityValueProperty<TEntity, TEntityView, Guid>(nameof(SupportId));

        /// <summary>
        ///  UnitId property
        /// </summary>
        public static readonly EntityValueProperty<TEntity, TEntityView, Guid> UnitIdProperty = new EntityValueProperty<TEntity, TEntityView, Guid>(nameof(UnitId));

        #endregion

        #region Properties

        /// <summary>
        ///  ActionSupportProdFactId
        /// </summary>
        public Guid ActionSupportProdFactId
        {
            get { return this.GetValue<Guid>(ActionSupportProdFactIdProperty); }
            set { this.SetValue(ActionSupportProdFactIdProperty, value); }
        }

        /// <summary>
        ///  ProdFactId
        /// </summary>
        public Guid ProdFactId
        {
            get { return this.GetValue<Guid>(ProdFactIdProperty); }
            set { this.SetValue(ProdFactIdProperty, value); }
        }

        /// <summary>
        /// Quantity
        /// </summary>
        public virtual decimal Quantity
        {
            // Virtual so a subclass can compute the quantity instead of storing it.
            get { return this.GetValue<decimal>(ActionSupportProdFactView<TEntity, TEntityView>.QuantityProperty); }
            set { this.SetValue(ActionSupportProdFactView<TEntity, TEntityView>.QuantityProperty, value); }
        }

        /// <summary>
        /// Ratio
        /// </summary>
        public virtual decimal Ratio
        {
            // Ratio and SupplyDrenchRatio use ViewValueProperty descriptors while the other values
            // use EntityValueProperty ones; UpdateRatio and UpdateSupplyDrenchRatio fill them in.
            get { return this.GetValue<decimal>(ActionSupportProdFactView<TEntity, TEntityView>.RatioProperty); }
            set { this.SetValue(ActionSupportProdFactView<TEntity, TEntityView>.RatioProperty, value); }
        }

        /// <summary>
        /// Apport ratio
        /// </summary>
        public virtual decimal SupplyDrenchRatio
        {
            get { return this.GetValue<decimal>(ActionSupportProdFactView<TEntity, TEntityView>.SupplyDrenchRatioProperty); }
            set { this.SetValue(SupplyDrenchRatioProperty, value); }
        }

        /// <summary>
        /// Support - Plot Libelle
        /// </summary>
        [DependOn("SupportId")]
        public string SupportLabel
        {
            get
            {
                // Returns an empty label when there is no support, no matching plot in the action,
                // no module to look plots up, or no lookup entry for the plot.
                if (this.SupportId.IsNullOrEmpty())
                    return string.Empty;

                ActionPlotView actionPlot = this.GetActionPlotView(this.SupportId);
                if (actionPlot == null)
                    return string.Empty;
                LookupPlot plotLookup = null;
                if (this.Module != null)
                {
                    plotLookup = this.Module.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).GetEntity(actionPlot.PlotId);
                }
                if (plotLookup == null)
                    return string.Empty;

                // The resource format receives the plot name, the converted worked surface in the
                // plot's all-decimals surface format, and the action's surface unit symbol, all in
                // the current culture.
                return string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Core.Action.InputActionForm.SupportLabel"), plotLookup.Name, actionPlot.ConvertedWorkedSurface.Value.ToString(actionPlot.AllDecimalsSurfaceFormat, CultureInfo.CurrentCulture), this.GetActionView().SurfaceUnit.Symbol);
            }
        }

        /// <summary>
        /// Support - Plot name
        /// </summary>
        [DependOn("SupportId")]
        public string SupportName
        {
            get
            {
                // Same lookup chain and empty-string fallbacks as SupportLabel, returning only the
                // plot name.
                if (this.SupportId.IsNullOrEmpty())
                    return string.Empty;

                ActionPlotView actionPlot = this.GetActionPlotView(this.SupportId);
                if (actionPlot == null)
                    return string.Empty;
                LookupPlot plotLookup = null;
                if (this.Module != null)
                {
                    plotLookup = this.Module.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).GetEntity(actionPlot.PlotId);
                }
                if (plotLookup == null)
                    return string.Empty;

                return plotLookup.Name;
            }
        }

        /// <summary>
        /// Decimal Number Surface
        /// </summary>
        public int DecimalNumber
        {
            get
            {
                // A missing module, missing settings or an empty unit collection all give 0.
                if (this.Module != null)
                {
                    UnitSettings unitSettings = ActionView.UnitSettings;
                    if (unitSettings != null && unitSettings.PlotKindSurfaceUnitCollection.Count > 0)
                    {
                        // Picks the first plot-kind unit whose id matches the Surface kind; First
                        // throws if the collection has entries but none match.
                        return unitSettings.PlotKindSurfaceUnitCollection.Where(plotKindUnit => plotKindUnit.PlotKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(PlotKindSurfaceUnitType.Surface))).Select(plotKindUnit => plotKindUnit.DecimalNumber).First();
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Id de la parcelle correspondante au support
        /// </summary>
        public Guid PlotId
        {
            get
            {
                // Stays Guid.Empty when there is no support or the action has no plot for it.
                Guid plotId = Guid.Empty;
                if (!this.SupportId.IsNullOrEmpty())
                {
                    ActionPlotView actionPlot = this.GetActionPlotView(this.SupportId);
                    if (actionPlot != null)
                    {
                        plotId = actionPlot.PlotId;
                    }
                }
                return plotId;
            }
        }

        /// <summary>
        /// Support Id
        /// </summary>
        public Guid SupportId
        {
            get { return this.GetValue<Guid>(ActionSupportProdFactView<TEntity, TEntityView>.SupportIdProperty); }
            set { this.SetValue(ActionSupportProdFactView<TEntity, TEntityView>.SupportIdProperty, value); }
        }

        /// <summary>
        /// Unit Id
        /// </summary>
        public Guid UnitId
        {
            get { return this.GetValue<Guid>(ActionSupportProdFactView<TEntity, TEntityView>.UnitIdProperty); }
            set { this.SetValue(ActionSupportProdFactView<TEntity, TEntityView>.UnitIdProperty, value); }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructeur statique
        /// </summary>
        static ActionSupportProdFactView()
        {
            // Runs once for each closed generic type, so each subclass registers its own handler;
            // the lambda forwards the event to the instance carried in e.EntityView.
            ActionSupportProdFactViewInstance.Initialized += new EventHandler<EntityInstancePropertyInitializedEventArgs<TEntity, TEntityView>>((sender, e) => ((ActionSupportProdFactView<TEntity, TEntityView>)e.EntityView).ActionSupportProdFactViewInstance_Initialized(sender, e));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Multiplier between Quantity and Ratio; overriding it changes UpdateRatio and
        /// UpdateQuantity consistently, since one divides by it and the other multiplies.
        /// </summary>
        protected virtual decimal ConversionFactor => 1M;

        /// <summary>
        /// Mise à jour du ratio
        /// </summary>
        public virtual void UpdateRatio()
        {
            ActionPlotView actionPlot = GetActionPlotView(this.SupportId);
            // Leaves Ratio untouched when no support is set or the action has no plot for it.
            if (actionPlot != null && !SupportId.IsNullOrEmpty())
            {
                if (actionPlot.ConvertedWorkedSurface > 0)
                {
                    // E.g. quantity 30 with factor 1 on a worked surface of 1.5 gives a ratio of
                    // 20.
                    Ratio = this.Quantity / this.ConversionFactor / actionPlot.ConvertedWorkedSurface.Value;
                }
                else
                {
                    // A zero, negative or missing surface gives 0 instead of a division by zero.
                    this.Ratio = 0;
                }
            }
        }

        /// <summary>
        /// Mise à jour du ratio dans le cas où le volume d'arrosage est saisi
        /// </summary>
        public virtual void UpdateRatioByDrenchVolume()
        {
            ActionView actionView = this.GetActionView();
            // Only applies when the action description shows drench volume; otherwise Ratio is
            // kept.
            if (actionView != null && actionView.ActionDescription != null && actionView.ActionDescription.IsDrenchVolumeDisplayed)
            {
                // A missing or non-positive volume also leaves Ratio unchanged.
                if (actionView.ActionDescription.DrenchVolumeByHa > 0)
                {
                    // Inverse of UpdateSupplyDrenchRatio: volume 400 and SupplyDrenchRatio 2.5
                    // give 400 / 100 * 2.5 = 10.
                    Ratio = actionView.ActionDescription.DrenchVolumeByHa.Value / 100M * this.SupplyDrenchRatio;
                }
            }
        }

        /// <summary>
        /// Mise à jour du ratio des apports
        /// </summary>
        public virtual void UpdateSupplyDrenchRatio()
        {
            ActionView actionView = GetActionView();
            if (actionView != null)
            {
                // A null description or volume, or a volume of 0 or less, makes the comparison
                // false and stores 0; otherwise ratio 10 with volume 400 gives 10 / 4 = 2.5.
                if (actionView.ActionDescription?.DrenchVolumeByHa > 0)
                    SupplyDrenchRatio = this.Ratio / (actionView.ActionDescription.DrenchVolumeByHa.Value / 100M);
                else
                    SupplyDrenchRatio = 0;
            }
            else
                SupplyDrenchRatio = 0;
        }

        /// <summary>
        /// Mise à jour de la quantité
        /// </summary>
        public virtual void UpdateQuantity()
        {
            ActionPlotView actionPlot = GetActionPlotView(this.SupportId);
            decimal quantity = 0;
            // No support or no plot leaves Quantity as it is.
            if (actionPlot != null && !SupportId.IsNullOrEmpty())
            {
                // Inverse of UpdateRatio, rounded to 7 decimals: ratio 20 times factor 1 times
                // surface 1.5 gives 30.
                quantity = Lanlavik.Math.Round(Lanlavik.Math.RoundKind.Initial, this.Ratio * ConversionFactor * actionPlot.ConvertedWorkedSurface.Value, 7);
                // Both sides are rounded the same way so a difference beyond the 7th decimal does
                // not trigger a write and its change notifications.
                if (quantity != Lanlavik.Math.Round(Lanlavik.Math.RoundKind.Initial, this.Quantity, 7))
                {
                    // The write is wrapped in an edit so it is committed as one change.
                    this.BeginEdit();
                    this.Quantity = quantity;
                    this.EndEdit();
                }
            }
        }

        /// <summary>
        /// OnInitialized
        /// </summary>
        private void ActionSupportProdFactViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<TEntity, TEntityView> e)
        {
            // Entries created by insertion are skipped; for the rest, Ratio is recomputed before
            // SupplyDrenchRatio because the latter is derived from it, and the casts below expect
            // the event args to be InputPropertyDescriptorEventArgs.
            if (e.Trigger == EntityInstancePropertyInitializedTrigger.Inserted)
            {
                return;
            }

            var actionView = this.GetActionView()?.ParentView;
            // Recalculation is also skipped when the action view's own parent implements
            // IActionSupportInfo.
            if (actionView != null && actionView is IActionSupportInfo)
            {
                return;
            }

            ((InputPropertyDescriptorEventArgs<TEntity, TEntityView>)e).EntityView.UpdateRatio();
            ((InputPropertyDescriptorEventArgs<TEntity, TEntityView>)e).EntityView.UpdateSupplyDrenchRatio();
        }

        /// <summary>
        /// Mise à jour du SupportId
        /// </summary>
        public virtual void UpdateSupportId(Guid supportId)
        {
            // When the support really changes, an edit is opened on this view and SupportId is
            // written; an equal id only re-raises the change notification so dependent labels
            // refresh.
            if (!GuidHelper.IsEqual(this.SupportId, supportId))
            {
                this.BeginEdit();
                this.SupportId = supportId;
            }
            else
            {
                this.RaisePropertyChanged(SupportIdProperty.Name);
            }
        }

        /// <summary>
        /// GetActionView
        /// </summary>
        public ActionView GetActionView()
        {
            // Forwards to the parent view; a parent that is itself such a view forwards further
            // up, and any other parent yields null.
            if (this.ParentView is IActionDependencyInfo actionDependencyInfo)
            {
                return actionDependencyInfo.GetActionView();
            }
            return null;
        }

        /// <summary>
        /// Resolves the action's plot for a support id through the same parent chain, returning
        /// null without a suitable parent.
        /// </summary>
        public ActionPlotView GetActionPlotView(Guid supportId)
        {
            if (this.ParentView is IActionDependencyInfo actionDependencyInfo)
            {
                return actionDependencyInfo.GetActionPlotView(supportId);
            }
            return null;
        }
        #endregion
    }
}
