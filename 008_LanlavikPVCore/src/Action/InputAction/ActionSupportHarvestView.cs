/*
 * Specializes the support entry for harvests so that Quantity is not stored on its own but is the
 * sum of the converted quantities of the entry's harvest movements. Writing Quantity either
 * rescales those movements or spreads a value over them. Ratio is that sum divided by the plot's
 * converted worked surface, and setting Ratio goes back through Quantity. The right type becomes
 * read-only once there are several movements or the first one is invoiced. A support change is
 * pushed to every movement before the entry's own SupportId, and the base recalculation methods
 * are emptied so they leave the movement-driven values alone.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Core.Action.HarvestMovement.InputHarvestMovement;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Action.InputAction
{
    public class ActionSupportHarvestView : ActionSupportProdFactView<ActionSupportHarvest, ActionSupportHarvestView>
    {
        #region Constructor

        public ActionSupportHarvestView() : base()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Ratio
        /// </summary>
        [DependOn("Quantity")]
        public override decimal Ratio
        {
            // Returns Quantity per unit of converted worked surface, e.g. 50 over a surface of 2.5
            // gives 20; with no plot or a missing or non-positive surface it reports 0.
            get
            {
                ActionPlotView actionPlot = GetActionPlotView(this.SupportId);
                if (actionPlot != null && actionPlot.ConvertedWorkedSurface != null && actionPlot.ConvertedWorkedSurface > 0)
                {
                    return this.Quantity / actionPlot.ConvertedWorkedSurface.Value;
                }
                else
                {
                    return 0M;
                }
            }
            // Does nothing when there is no plot, no movement list or no positive surface, so an
            // assigned ratio is dropped in those cases.
            set
            {
                ActionPlotView actionPlot = GetActionPlotView(this.SupportId);
                if (actionPlot != null && this.HarvestMovements != null && actionPlot.ConvertedWorkedSurface != null && actionPlot.ConvertedWorkedSurface > 0)
                {
                    // This equals the current ratio, since Quantity is itself the sum of the
                    // movements.
                    decimal sumHMQuantity = this.HarvestMovements.Sum((item) => item.QuantityConvert.Value) / actionPlot.ConvertedWorkedSurface.Value;
                    if (sumHMQuantity != 0M)
                    {
                        // Scales the existing quantity so the movements keep their shares, e.g.
                        // current ratio 20 and new value 30 give factor 1.5, turning a quantity of
                        // 50 into 75.
                        decimal factor = value / sumHMQuantity;

                        this.Quantity = this.Quantity * factor;
                    }
                    else
                    {
                        // With nothing to scale, the quantity is rebuilt as ratio times surface,
                        // and the Quantity setter then spreads it over the movements.
                        this.Quantity = value * actionPlot.ConvertedWorkedSurface.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Quantity
        /// </summary>
        [DependOn("HarvestMovements.Count")]
        [DependOn("HarvestMovements[AnyItems].QuantityConvert")]
        [DependOn("SupportId")]
        public override decimal Quantity
        {
            get 
            { 
                // Recomputed on every read; the DependOn attributes list the movement changes that
                // should refresh it.
                return this.HarvestMovements.Sum((item) => item.QuantityConvert.Value);
            }
            set
            {
                // Scaling needs a non-zero total; a zero total takes the branch that overwrites
                // each movement outright.
                decimal calculatedQuantity = this.HarvestMovements.Sum((item) => item.QuantityConvert.Value);
                decimal factor = 1M;
                if (calculatedQuantity != 0M)
                {
                    factor = value / calculatedQuantity;
                    // Skipping a factor of exactly 1 avoids needless edit cycles on every
                    // movement.
                    if (factor != 1)
                    {
                        foreach (HarvestMovementView harvestMovement in this.HarvestMovements)
                        {
                            harvestMovement.BeginEdit();
                            // Multiplying each movement by value over total keeps their
                            // proportions, e.g. movements of 20 and 30 set to 100 become 40 and
                            // 60.
                            harvestMovement.QuantityConvert = harvestMovement.QuantityConvert * factor;
                            harvestMovement.EndEdit();
                        }
                    }
                }
                else
                {
                    // With no movement to hold the value, one is created with default values tied
                    // to this unit, action, production factor and support.
                    if (!this.HarvestMovements.Any())
                    {
                        Common.Action.HarvestMovement movement = new Common.Action.HarvestMovement();
                        HarvestMovementRule.InitializeDefaultValues(movement, UnitId, this.GetActionView().Id, this.ProdFactId, this.SupportId);
                        HarvestMovement.InputHarvestMovementModule.AddMovement(this.HarvestMovements, movement);
                    }
                    foreach (HarvestMovementView harvestMovement in this.HarvestMovements)
                    {
                        harvestMovement.BeginEdit();
                        // The value is split evenly, e.g. 90 over three movements gives 30 each.
                        harvestMovement.QuantityConvert = value / this.HarvestMovements.Count;
                        harvestMovement.EndEdit();
                    }

                }
            }
        }

        /// <summary>
        /// Override right type
        /// </summary>
        [DependOn("HarvestMovements.Count")]
        [DependOn("HarvestMovements[AnyItems].IsInvoiced")]
        public RightType ActionDetailHarvestOverrideRightType
        {
            get
            {
                // Only the first movement's IsInvoiced flag is checked; an empty list yields
                // Write.
                if (this.HarvestMovements.Count > 1 || this.HarvestMovements.Select<HarvestMovementView, bool>(item => item.IsInvoiced.GetValueOrDefault()).FirstOrDefault())
                {
                    return RightType.Read;
                }
                else
                {
                    return RightType.Write;
                }
            }
        }

        /// <summary>
        /// Harvest movements collection
        /// </summary>
        public ListView<HarvestMovementView> HarvestMovements
        {
            // Movement list read through HarvestMovementsProperty; Quantity, Ratio and the right
            // type all derive from it.
            get { return this.GetValue<ListView<HarvestMovementView>>(HarvestMovementsProperty); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Mise à jour du SupportId
        /// </summary>
        public override void UpdateSupportId(Guid supportId)
        {
            // Each movement gets the new support inside its own edit before the entry's SupportId
            // changes, all within one edit of this view.
            if (!GuidHelper.IsEqual(this.SupportId, supportId))
            {
                this.BeginEdit();
                foreach (var harvestMovement in this.HarvestMovements)
                {
                    harvestMovement.BeginEdit();
                    harvestMovement.SupportId = supportId;
                    harvestMovement.EndEdit();
                }
                this.SupportId = supportId;
                this.EndEdit();
            }
            else
            {
                // Same support: a change notification is still raised so bound displays refresh.
                RaisePropertyChanged(SupportIdProperty.Name);
            }
        }

        /// <summary>
        /// Left empty because Quantity is always the sum of the movements, so there is no stored
        /// value to recompute from Ratio.
        /// </summary>
        public override void UpdateQuantity()
        {
        }

        /// <summary>
        /// Left empty since Ratio is computed in its getter; the base Initialized handler's call
        /// here therefore changes nothing.
        /// </summary>
        public override void UpdateRatio()
        {
        }

        /// <summary>
        /// Left empty, so SupplyDrenchRatio keeps the value it already holds instead of being
        /// derived from Ratio.
        /// </summary>
        public override void UpdateSupplyDrenchRatio()
        {
        }

        #endregion

        #region Properties descriptions

        /// <summary>
        /// Harvest movements collection property
        /// </summary>
        public static readonly EntityListProperty<ActionSupportHarvest, ActionSupportHarvestView, Common.Action.HarvestMovement, HarvestMovementView> HarvestMovementsProperty = new EntityListProperty<ActionSupportHarvest, ActionSupportHarvestView, Common.Action.HarvestMovement, HarvestMovementView>("HarvestMovements");

        #endregion
    }
}
