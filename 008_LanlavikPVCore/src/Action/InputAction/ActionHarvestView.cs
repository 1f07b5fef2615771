/*
 * Holds a harvest action's production-fact entry: a unit identifier, a list of finality ids, and
 * totals worked out from its per-support entries in ActionSupportProdFacts. The total quantity is
 * the sum of the support quantities. Setting it scales each support in proportion, or, when they
 * sum to zero, splits the value by each plot's worked surface. The total ratio divides that sum by
 * the parent action's converted surface, and two text properties format these numbers with unit
 * symbols looked up through the module. The constructor wires up a validation check and a handler
 * that empties the finality ids when one production fact replaces another.
 */
namespace Lanlavik.PV.Core.Action.InputAction
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik;
    using Lanlavik.ComponentModel;
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Action;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Core.Action.HarvestMovement.InputHarvestMovement;
    using Lanlavik.PV.Core.List.Unit;
    using Lanlavik.Rights;
    using Lanlavik.Windows.Data.PropertyDescription;

    /// <summary>
    /// ViewModel for a list of ActionHarvest
    /// </summary>
    public class ActionHarvestView : ActionProdFactView<ActionHarvest, ActionHarvestView, ActionSupportHarvest, ActionSupportHarvestView>
    {
        /// <summary>
        /// Property for Unit
        /// </summary>
        public static readonly EntityValueProperty<ActionHarvest, ActionHarvestView, Guid> UnitIdProperty;

        /// <summary>
        /// FinalityIds
        /// </summary>
        public static readonly EntityListPrimitiveProperty<ActionHarvest, ActionHarvestView, short> FinalityIdsProperty;

        /// <summary>
        /// Initializes static members of the <see cref="ActionHarvestView"/> class.
        /// </summary>
        static ActionHarvestView()
        {
            // Each property is created once for the type; instance values go through GetValue and
            // SetValue in the UnitId and FinalityIds accessors.
            UnitIdProperty = new EntityValueProperty<ActionHarvest, ActionHarvestView, Guid>("UnitId");
            FinalityIdsProperty = new EntityListPrimitiveProperty<ActionHarvest, ActionHarvestView, short>("FinalityIds");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionHarvestView"/> class.
        /// </summary>
        public ActionHarvestView()
            : base()
        {
            // ProdFactIdProperty is static, so this handler attaches to a shared event; the
            // handler acts on e.EntityView, the view that raised the change, not on this instance.
            ActionProdFactViewInstance.Validating += this.ActionHarvestViewInstance_Validating;
            ProdFactIdProperty.Changed += this.ProdFactIdProperty_Changed;
        }

        /// <summary>
        /// Rights on total ActionHarvestView
        /// </summary>
        [DependOn("ProdFactId")]
        [DependOn("ActionSupportProdFacts[AnyItems].HarvestMovements.Count")]
        [DependOn("ActionSupportProdFacts.Count")]
        [DependOn("ActionSupportProdFacts[AnyItems].HarvestMovements[AnyItems].IsInvoiced")]
        public RightType TotalActionHarvestOverrideRightType
        {
            get 
            {
                // Edit when no production fact is set. Otherwise ReadOnly, unless some support has
                // more than one harvest movement or its first movement is invoiced, which gives
                // Edit. For example, movement counts [1, 1] with nothing invoiced give ReadOnly,
                // while [1, 2] give Edit.
                bool result = true;
                if (this.ProdFactId.IsNullOrEmpty())
                {
                    return RightType.Edit;
                }

                foreach (ActionSupportHarvestView actionSupportProdFact in this.ActionSupportProdFacts)
                {
                    // Only the first movement's IsInvoiced is checked. A null flag counts as
                    // false, and a support with no movements gives false from FirstOrDefault.
                    if (actionSupportProdFact.HarvestMovements.Count > 1 || actionSupportProdFact.HarvestMovements.Select(mov => mov.IsInvoiced.GetValueOrDefault()).FirstOrDefault())
                    {
                        result = false;
                        break;
                    }
                }

                if (result)
                {
                    return RightType.ReadOnly;
                }

                return RightType.Edit;  
            }
        }

        /// <summary>
        /// Rights on ActionHarvestView
        /// </summary>
        [DependOn("ProdFactId")]
        public RightType ActionHarvestOverrideRightType
        {
            get
            {
                // Edit while no production fact is chosen, ReadOnly once one is set; unlike the
                // total right above, the movements play no part here.
                if (this.ProdFactId.IsNullOrEmpty())
                {
                    return RightType.Edit;
                }
                else
                {
                    return RightType.ReadOnly;
                }
            }
        }

        /// <summary>
        /// Gets or sets the unit identifier.
        /// </summary>
        /// <value>
        /// The unit identifier.
        /// </value>
        public Guid UnitId
        {
            get { return this.GetValue(UnitIdProperty); }
            set { this.SetValue(UnitIdProperty, value); }
        }

        /// <summary>
        /// Gets or sets the finality ids.
        /// </summary>
        /// <value>
        /// The finality ids.
        /// </value>
        public IList<short> FinalityIds
        {
            get { return this.GetValue(FinalityIdsProperty); }
            set { this.SetValue(FinalityIdsProperty, value); }
        }

        /// <inheritDoc />
        public override void UpdateTotalActionQuantity()
        {
            // Nothing is pushed here because the harvest total is computed on demand in the
            // TotalActionQuantity getter; the empty overrides that follow likewise leave the
            // supports untouched.
            return;
        }

        /// <inheritDoc />
        public override void UpdateActionSupportProdFactQuantity(bool isQuantityKept, bool isDetailed)
        {
        }
        
        /// <inheritDoc />
        internal override void CopyToActionProdFactQuantity()
        {
        }

        /// <inheritDoc />
        public override void UpdateTotalActionRatio()
        {
            return;
        }
        
        /// <inheritDoc />
        public override void UpdateTotalActionSupplyDrenchRatio()
        {
            return;
        }

        #region TotalActionQuantity

        /// <summary>
        /// Gets or sets the total action quantity.
        /// </summary>
        /// <value>
        /// The total action quantity.
        /// </value>
        [DependOn("ActionSupportProdFacts[AnyItems].Quantity")]
        public override decimal TotalActionQuantity
        {
            get
            {
                decimal result = 0;
                // A null collection gives 0, and so does an empty one, since the loop adds
                // nothing.
                if (this.ActionSupportProdFacts is null)
                {
                    return 0;
                }

                foreach (ActionSupportHarvestView actionSupport in this.ActionSupportProdFacts)
                {
                    result += actionSupport.Quantity;
                }

                return result;
            }

            set
            {
                // With no supports there is nothing to distribute, so the assigned value is
                // dropped.
                if (this.ActionSupportProdFacts is null)
                {
                    return;
                }

                decimal sum = 0;
                foreach (ActionSupportHarvestView actionSupport in this.ActionSupportProdFacts)
                {
                    sum += actionSupport.Quantity;
                }

                // When the current quantities are non-zero, each is scaled by value / sum. For
                // example, quantities 2 and 6 (sum 8) set to a total of 12 give a ratio of 1.5, so
                // they become 3 and 9. A ratio of exactly 1 skips the edits.
                decimal ratio = 1;
                if (sum != 0)
                {
                    ratio = value / sum;
                    if (ratio != 1)
                    {
                        foreach (ActionSupportHarvestView actionSupport in this.ActionSupportProdFacts)
                        {
                            // Each change is wrapped in BeginEdit/EndEdit on its own support
                            // entry.
                            actionSupport.BeginEdit();
                            actionSupport.Quantity = ratio * actionSupport.Quantity;
                            actionSupport.EndEdit();
                        }
                    }
                }
                else
                {
                    // When all quantities are zero, scaling cannot work, so the value is split by
                    // surface instead: each support whose plot has a worked surface gets value ×
                    // WorkedSurface / action Surface. For example, surface 10, worked 4 and a
                    // total of 5 give 2. Supports with no matching plot or no worked surface keep
                    // their quantity, and a zero action surface sets nothing.
                    ActionView actionView = this.GetActionView();
                    foreach (ActionSupportHarvestView actionSupport in this.ActionSupportProdFacts)
                    {
                        // A support is matched to its plot by SupportId, and the first match wins.
                        ActionPlotView actionPlot = actionView.ActionPlots.FirstOrDefault(item => item.SupportId == actionSupport.SupportId);
                        ratio = 1;
                        if (actionView.Surface != 0 && actionPlot is not null)
                        {
                            if (actionPlot.WorkedSurface.HasValue)
                            {
                                ratio = actionPlot.WorkedSurface.Value / actionView.Surface;
                                actionSupport.BeginEdit();
                                actionSupport.Quantity = value * ratio;
                                actionSupport.EndEdit();
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region TotalActionRatio

        /// <summary>
        /// Gets or sets the total action ratio.
        /// </summary>
        /// <value>
        /// The total action ratio.
        /// </value>
        [DependOn("ActionSupportProdFacts[AnyItems].Quantity")]
        [DependOn("ActionSupportProdFacts.Count")]
        public override decimal TotalActionRatio
        {
            get
            {
                // Quantity per converted surface. For example, a total of 12 over a converted
                // surface of 4 gives 3. It returns 0 when there is no action view or the converted
                // surface is zero, which avoids a division by zero.
                ActionView actionView = this.GetActionView();
                if (actionView is not null)
                {
                    if (actionView.ConvertedSurface == 0)
                    {
                        return 0;
                    }

                    // The setter splits quantity by Surface, while this getter divides by
                    // ConvertedSurface.
                    return this.TotalActionQuantity / actionView.ConvertedSurface;
                }

                return 0;
            }

            set
            {
                // The same ratio is written to every support's Ratio; the quantities are not
                // changed directly here.
                foreach (ActionSupportHarvestView actionSupport in this.ActionSupportProdFacts)
                {
                    actionSupport.BeginEdit();
                    actionSupport.Ratio = value;
                    actionSupport.EndEdit();
                }
            }
        }

        /// <summary>
        /// Gets TotalActionRatioWithUnit.
        /// </summary>
        [DependOn("ProdFactId")]
        [DependOn("ActionSupportProdFacts[AnyItems].Ratio")]
        public string TotalActionRatioWithUnit
        {
            get
            {
                // The unit is looked up by UnitId through the module's LookupUnitDataProvider. The
                // result is an empty string when there is no module, no unit or unit symbol, or no
                // action view.
                if (this.Module is not null)
                {
                    LookupUnit unit = ((IObjectProvider)this.Module).InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(this.UnitId);
                    ActionView actionView = this.GetActionView();
                    if (unit?.Symbol is not null && actionView is not null)
                    {
                        // A non-zero ratio is formatted with the ratio, the unit symbol and the
                        // surface unit symbol; a zero ratio uses the empty-ratio resource, which
                        // takes only the two symbols.
                        if (this.TotalActionRatio != 0)
                        {
                            return string.Format(ApplicationResources.Instance.GetString("Core.Action.InputActionForm.ProdFactRatioWithUnit"), this.TotalActionRatio, unit.Symbol, actionView.SurfaceUnit.Symbol);
                        }
                        else
                        {
                            return string.Format(ApplicationResources.Instance.GetString("Core.Action.InputActionForm.EmptyProdFactRatioWithUnit"), unit.Symbol, actionView.SurfaceUnit.Symbol);
                        }
                    }
                }

                return string.Empty;
            }
        }
        #endregion

        #region TotalActionQuantityWithUnit

        /// <summary>
        /// Gets TotalActionQuantityWithUnit.
        /// </summary>
        [DependOn("ProdFactId")]
        [DependOn("TotalActionQuantity")]
        public string TotalActionQuantityWithUnit
        {
            get
            {
                // Same unit lookup as the ratio text; an empty string is returned whenever the
                // unit or its symbol cannot be found.
                if (this.Module is null)
                {
                    return string.Empty;
                }

                LookupUnit unit = ((IObjectProvider)this.Module).InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(this.UnitId);
                if (unit is null || unit.Symbol is null)
                {
                    return string.Empty;
                }

                // Read once so the zero test and the formatting use the same sum.
                decimal totalProductQuantity = this.TotalActionQuantity;
                if (totalProductQuantity != 0)
                {
                    return string.Format(ApplicationResources.Instance.GetString("Core.Action.InputActionForm.ProdFactQuantityWithUnit"), totalProductQuantity, unit.Symbol);
                }
                else
                {
                    return string.Format(ApplicationResources.Instance.GetString("Core.Action.InputActionForm.EmptyProdFactQuantityWithUnit"), unit.Symbol);
                }
            }
        }
        #endregion

        /// <summary>
        /// Clears the finality ids when the product fact changes
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event args</param>
        private void ProdFactIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionHarvest, ActionHarvestView, Guid> e)
        {
            // Clears the ids only when one non-empty production fact replaces another. The first
            // assignment and a reset to empty keep the existing ids, and a null list is left
            // alone.
            if (!e.OldValue.IsNullOrEmpty() && !e.CurrentValue.IsNullOrEmpty() && e.EntityView.FinalityIds is not null)
            {
                e.EntityView.FinalityIds.Clear();
            }
        }

        /// <summary>
        /// ActionHarvest view instance Validating event handler
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Instance of EntityInstancePropertyValidatingEventArgs</param>
        private void ActionHarvestViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<ActionHarvest, ActionHarvestView> e)
        {
            // The harvest rule runs only once a production fact is chosen; its findings go into
            // e.BusinessResult.
            if (!e.EntityView.ProdFactId.IsNullOrEmpty())
            {
                // The rule checks UpdatingEntity, the entity holding the pending edits.
                var actionHarvest = e.EntityView.UpdatingEntity;
                new ActionRule().CheckActionHarvest(actionHarvest, e.BusinessResult);
            }
        }
    }
}
