/*
 * Keeps a product line of an action consistent with its per-support rows: the total quantity, the
 * per-area ratio and the drench ratio. When any of these changes, at the total level or on one
 * support, the others are recomputed. The constructor attaches handlers to the Changed events of
 * the total properties and of the support-level Quantity, Ratio and SupplyDrenchRatio properties.
 * Each handler either pushes the edited value down to the supports or sums the supports back up,
 * then re-derives the totals. The shared _isQuantityUpdating flag is held during each cascade, so
 * values written inside it do not start a second one. Surfaces and the drench volume per hectare
 * come from the enclosing ActionView, found through the ParentView chain.
 */
using System;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Action.InputAction
{
    /// <summary>
    /// Classe de base pour les vue principalement produit phyto ou engrais
    /// </summary>
    /// <typeparam name="TEntity">Entité associée (le type doit hériter depuis ActionProdFact)</typeparam>
    /// <typeparam name="TSupportEntity">Entité associée des supports (le type doit hériter depuis ActionSupportProdFact)</typeparam>
    /// <typeparam name="TEntityView">Vue associée (le type doit hériter depuis ActionProdFacView)</typeparam>
    /// <typeparam name="TSupportEntityView">Vue associée des supports (le type doit hériter depuis ActionSupportProdFacView)</typeparam>
    public class ActionProdFactView<TEntity, TEntityView, TSupportEntity, TSupportEntityView> : EntityViewBase<TEntity>, IActionDependencyInfo
                                                                                                        where TEntity : ActionProdFact<TSupportEntity>
                                                                                                        where TEntityView : ActionProdFactView<TEntity, TEntityView, TSupportEntity, TSupportEntityView>
                                                                                                        where TSupportEntity : ActionSupportProdFact, new()
                                                                                                        where TSupportEntityView : ActionSupportProdFactView<TSupportEntity, TSupportEntityView>
    {
        #region Fields

        /// <summary>
        /// Backing value for ActionProdFactOverrideRightType; the getter overwrites it on every
        /// read, so a value given to the setter lasts only until the next get.
        /// </summary>
        private Rights.RightType _actionProdFactOverrideRightType;
        /// <summary>
        /// Compared against the support count in ActionProdFactDetailWidth; at more rows than this,
        /// the width grows to leave room for the scrollbar.
        /// </summary>
        private int _prodFactsWithoutScroll = 8; // Nombre d'éléments de ActionSupportProdFacts avant qu'ils ne provoquent un scroll vertical

        /// <summary>
        /// Indicateur de l'état de modification de la quantité
        /// </summary>
        protected bool _isQuantityUpdating;
        #endregion

        #region Properties

        /// <summary>
        /// Propriété indiquant si l'action influe sur son action parente
        /// </summary>
        public bool IsPostTreatment
        {
            // Defaults to false when no ActionView can be reached through the parent chain. Every
            // handler that returns early on post-treatment therefore still runs for a detached
            // view.
            get { return this.GetActionView()?.IsPostTreatment ?? false; }
        }

        /// <summary>
        /// Accesseur et modificateur donneurs de droits, ne pas uiliser
        /// </summary>
        [DependOn("ProdFactId")]
        public Lanlavik.Rights.RightType ActionProdFactOverrideRightType
        {
            // Derived only from ProdFactId: an empty or null id gives Create and any other id
            // gives Modify. The DependOn attribute ties its refresh to ProdFactId changes.
            get
            {
                if (GuidHelper.IsNullOrEmpty(this.ProdFactId))
                    this._actionProdFactOverrideRightType = Rights.RightType.Create;
                else
                    this._actionProdFactOverrideRightType = Rights.RightType.Modify;

                return _actionProdFactOverrideRightType;
            }
            set { this._actionProdFactOverrideRightType = value; }
        }

        /// <summary>
        /// Largeur de la zone de saisie des supports (s'agrandit si un scroll vertical en a besoin)
        /// </summary>
        [DependOn("ActionSupportProdFacts.Count")]
        public double ActionProdFactDetailWidth
        {
            get
            {
                // Example: with 8 supports the width stays 322; with 9 it becomes 340. A null list
                // is treated like a short one.
                int size = 322;
                if((this.ActionSupportProdFacts != null) && (this.ActionSupportProdFacts.Count > this._prodFactsWithoutScroll))
                    return size + 18;

                return size;
            }
        }

        /// <summary>
        /// Facteur de conversion, set to One by default.
        /// </summary>
        protected virtual decimal ConversionFactor { get { return decimal.One; } }

        /// <summary>
        /// Stored through TotalActionQuantityProperty; its Changed handler dispatches the new total
        /// over the supports unless the guard flag is set.
        /// </summary>
        public virtual decimal TotalActionQuantity
        {
            get
            {
                return this.GetValue(ActionProdFactView<TEntity, TEntityView, TSupportEntity, TSupportEntityView>.TotalActionQuantityProperty);
            }
            set
            {
                this.SetValue(ActionProdFactView<TEntity, TEntityView, TSupportEntity, TSupportEntityView>.TotalActionQuantityProperty, value);
            }
        }

        /// <summary>
        /// Stored through TotalActionRatioProperty; setting it from outside a cascade copies the
        /// ratio to every support and re-derives quantities.
        /// </summary>
        public virtual decimal TotalActionRatio
        {
            get
            {
                return this.GetValue(ActionProdFactView<TEntity, TEntityView, TSupportEntity, TSupportEntityView>.TotalActionRatioProperty);
            }
            set
            {
                this.SetValue(ActionProdFactView<TEntity, TEntityView, TSupportEntity, TSupportEntityView>.TotalActionRatioProperty, value);
            }
        }

        /// <summary>
        /// Stored through TotalActionSupplyDrenchRatioProperty; its handler recomputes ratios and
        /// quantities only once a product id is set.
        /// </summary>
        public virtual decimal TotalActionSupplyDrenchRatio
        {
            get
            {
                return this.GetValue(ActionProdFactView<TEntity, TEntityView, TSupportEntity, TSupportEntityView>.TotalActionSupplyDrenchRatioProperty);
            }
            set
            {
                this.SetValue(ActionProdFactView<TEntity, TEntityView, TSupportEntity, TSupportEntityView>.TotalActionSupplyDrenchRatioProperty, value);
            }
        }

        /// <summary>
        /// Graisse de la police (gras si le produit est détaillé)
        /// </summary>
        [DependOn("ActionSupportProdFacts[AnyItems].Quantity")]
        [DependOn("ActionSupportProdFacts[AnyItems].Ratio")]
        [DependOn("ActionSupportProdFacts.Count")]
        public System.Windows.FontWeight FontWeight
        {
            // Bold only when the product line counts as detailed and is not a post-treatment, so a
            // detailed post-treatment line stays normal.
            get 
            {
                if (this.IsDetailed 
                    && !this.IsPostTreatment)
                    return System.Windows.FontWeights.Bold;

                return System.Windows.FontWeights.Normal;
            }
        }

        public bool IsDetailed
        {
            get
            {
                // The null checks on the action and on its ActionPlots come before ActionRule is
                // consulted, so a view without a reachable action or plot list reports not
                // detailed.
                var action = this.GetActionView();
                return action != null && action.UpdatingEntity.ActionPlots != null && new ActionRule().ActionProdFactIsDetail(action.UpdatingEntity, this.UpdatingEntity);
            }
        }

        /// <summary>
        /// Indique si le détail de l'action est replié
        /// </summary>
        public bool IsCollapsed
        {
            get
            {
                return this.GetValue(ActionProdFactView<TEntity, TEntityView, TSupportEntity, TSupportEntityView>.IsCollapsedProperty);
            }
            set
            {
                this.SetValue(ActionProdFactView<TEntity, TEntityView, TSupportEntity, TSupportEntityView>.IsCollapsedProperty, value);
            }
        }

        /// <summary>
        /// Recomputed on every read through CalculateDrenchVolumeByHa, which may trigger the
        /// description's own calculation when the stored volume is zero.
        /// </summary>
        public decimal ActionDrenchVolumeByHa
        {
            get
            {
                return this.CalculateDrenchVolumeByHa();
            }
        }
        #endregion

        #region Property descriptors

        /// <summary>
        /// The total quantity and total ratio descriptors share the same options; the drench-ratio
        /// descriptor below is created without options.
        /// </summary>
        public static ViewValueProperty<TEntity, TEntityView, decimal> TotalActionQuantityProperty = new ViewValueProperty<TEntity, TEntityView, decimal>("TotalActionQuantity", ViewPropertyOptions.CalculatedUpdatable);
        public static ViewValueProperty<TEntity, TEntityView, decimal> TotalActionRatioProperty = new ViewValueProperty<TEntity, TEntityView, decimal>("TotalActionRatio", ViewPropertyOptions.CalculatedUpdatable);
        public static ViewValueProperty<TEntity, TEntityView, decimal> TotalActionSupplyDrenchRatioProperty = new ViewValueProperty<TEntity, TEntityView, decimal>("TotalActionSupplyDrenchRatio");
        /// <summary>
        /// Unlike the totals, collapse state has no entity counterpart in this class and is
        /// declared UpdatableOnly.
        /// </summary>
        public static readonly ViewValueProperty<TEntity, TEntityView, Boolean> IsCollapsedProperty = new ViewValueProperty<TEntity, TEntityView, bool>("IsCollapsed", ViewPropertyOptions.UpdatableOnly);

        /// <summary>
        /// Its Initialized event is what runs the first computation of the three totals for a newly
        /// loaded view.
        /// </summary>
        public static readonly EntityInstanceProperty<TEntity, TEntityView> ActionProdFactViewInstance = new EntityInstanceProperty<TEntity, TEntityView>();

        /// <summary>
        /// ProdFactId drives both the Create/Modify right and whether a drench-ratio change is
        /// allowed to recompute supplies.
        /// </summary>
        public static readonly EntityValueProperty<TEntity, TEntityView, Guid> ProdFactIdProperty = new EntityValueProperty<TEntity, TEntityView, Guid>("ProdFactId");
        public static readonly EntityValueProperty<TEntity, TEntityView, Guid> ActionIdProperty = new EntityValueProperty<TEntity, TEntityView, Guid>("ActionId");
        public static readonly EntityValueProperty<TEntity, TEntityView, Boolean> SimulateEditingProperty = new EntityValueProperty<TEntity, TEntityView, bool>("SimulateEditing");
        /// <summary>
        /// List of support rows; the rest of the class treats it as possibly null and skips support
        /// work in that case.
        /// </summary>
        public static readonly EntityListProperty<TEntity, TEntityView, TSupportEntity, TSupportEntityView> ActionSupportProdFactsProperty = new EntityListProperty<TEntity, TEntityView, TSupportEntity, TSupportEntityView>("ActionSupportProdFacts");
        #endregion

        /// <summary>
        /// Runs once per closed generic type and sets zero as the lower bound for both totals and
        /// for each support's Quantity and Ratio.
        /// </summary>
        static ActionProdFactView()
        {
            TotalActionQuantityProperty.MinValue = 0;

            ActionSupportProdFactView<TSupportEntity, TSupportEntityView>.QuantityProperty.MinValue = 0;
            ActionSupportProdFactView<TSupportEntity, TSupportEntityView>.RatioProperty.MinValue = 0;

            TotalActionRatioProperty.MinValue = 0;
        }

        ///<summary>
        ///Constructeur de la classe
        ///</summary>
		public ActionProdFactView()
		{
            // These descriptors are static, so every view instance adds its handlers to the same
            // events. The total-level handlers compare e.EntityView with this so that only the
            // owning view reacts.
            ActionSupportProdFactView<TSupportEntity, TSupportEntityView>.QuantityProperty.Changed += QuantityProperty_Changed;
            ActionSupportProdFactView<TSupportEntity, TSupportEntityView>.RatioProperty.Changed += RatioProperty_Changed;
            ActionSupportProdFactView<TSupportEntity, TSupportEntityView>.SupplyDrenchRatioProperty.Changed += SupplyDrenchRatioProperty_Changed;

            // Whenever the total quantity is set from outside a cascade, this handler spreads it
            // over the supports.
            TotalActionQuantityProperty.Changed += TotalActionQuantityProperty_Changed;

            TotalActionRatioProperty.Changed += TotalActionRatioProperty_Changed;
            TotalActionSupplyDrenchRatioProperty.Changed += TotalActionSupplyDrenchRatioProperty_Changed;

            // The Initialized hookup is what computes the totals from loaded support data.
            ActionProdFactViewInstance.Initialized += ActionProdFactViewInstance_Initialized;
		}

        /// <summary>
        /// Returns the description's drench volume per hectare, or zero when there is no action
        /// view or no description.
        /// </summary>
        private decimal CalculateDrenchVolumeByHa()
        {
            var actionView = this.GetActionView();
            if (actionView != null && actionView.ActionDescription != null)
            {
                // A zero volume is taken as not yet computed, so the description is asked to
                // calculate it before the value is read.
                if (actionView.ActionDescription.DrenchVolumeByHa == 0)
                    actionView.ActionDescription.CalculateDrenchVolumeByHa();

                return actionView.ActionDescription.DrenchVolumeByHa.Value;
            }

            return Decimal.Zero;
        }

        /// <summary>
        /// Verrouille la modification des quantités
        /// </summary>
        public void LockQuantities()
        {
            // Sets the same guard the handlers use. While it is held, every guarded handler and
            // update method skips its cascade, so callers must pair it with UnlockQuantities.
            this._isQuantityUpdating = true;
        }

        /// <summary>
        /// Déverrouille la modification des quantités
        /// </summary>
        public void UnlockQuantities()
        {
            // Clears the guard unconditionally, even if a cascade that set it is still running.
            this._isQuantityUpdating = false;
        }

        /// <summary>
        /// Mets à jour le ratio total
        /// </summary>
        public virtual void UpdateTotalActionRatio()
        {
            // Without an action view the current ratio is left untouched, not zeroed.
            var action = this.GetActionView();
            if(action != null)
            {
                var actionSurface = action.ConvertedSurface;
                // A zero surface forces a zero ratio, which avoids a division by zero.
                if (actionSurface == Decimal.Zero)
                {
                    this.TotalActionRatio = Decimal.Zero;
                    return;
                }

                // Example: quantity 50, ConversionFactor 1 and surface 2.5 give a ratio of 20. A
                // subclass with a factor of 1000 would give 0.02.
                this.TotalActionRatio = this.TotalActionQuantity / ConversionFactor / actionSurface;
            }
        }

        /// <summary>
        /// Mets a jour le ratio total par rapport a la dose
        /// </summary>
        public virtual void UpdateTotalActionRatioByDrenchVolume()
        {
            // The zero test is on Surface, while the ratio itself is computed from the drench
            // ratio and the drench volume.
            var action = this.GetActionView();
            if (action != null)
            {
                if (action.Surface == Decimal.Zero)
                {
                    this.TotalActionRatio = Decimal.Zero;
                    return;
                }

				// Example: drench ratio 0.5 and a drench volume of 200 per hectare give 0.5 × 200
				// / 100 = 1. This is the inverse of UpdateTotalActionSupplyDrenchRatio.
				this.TotalActionRatio = this.TotalActionSupplyDrenchRatio * this.ActionDrenchVolumeByHa / 100;
            }
        }

        /// <summary>
        /// Calcule le ratio total quart en fonction du ratio total et du volume de bouillie
        /// </summary>
        public virtual void UpdateTotalActionSupplyDrenchRatio()
        {
            // The drench volume is read twice and recomputed on each read; a volume of zero or
            // below yields a zero drench ratio instead of a division by zero.
            if(this.ActionDrenchVolumeByHa > Decimal.Zero)
            {
                // Example: ratio 1 and volume 200 give 1 / (200 / 100) = 0.5.
                this.TotalActionSupplyDrenchRatio = this.TotalActionRatio / (this.ActionDrenchVolumeByHa / 100);
                return;
            }
            
            this.TotalActionSupplyDrenchRatio = Decimal.Zero;
        }

        /// <summary>
        /// Mets à jour la quantité total
        /// </summary>
        public virtual void UpdateTotalActionQuantity()
        {
            // Sums the support quantities into the total. A null or empty list sets the total to
            // zero, which is then written through the property like any other value.
            decimal totalActionQuantity = 0;
			if(this.ActionSupportProdFacts != null)
			{
				foreach(var actionSupportProdFact in this.ActionSupportProdFacts)
				{
					totalActionQuantity += actionSupportProdFact.Quantity;
				}
			}
			this.TotalActionQuantity = totalActionQuantity;
        }

        /// <summary>
        /// Copies the total action ratio to all of the action prod facts
        /// </summary>
        private void CopyToActionProdFactRatio()
        {
            // Every support receives the same total ratio, whatever its surface; a null list
            // leaves nothing to copy.
            if (this.ActionSupportProdFacts != null)
            {
                foreach (var actionSupportProdFact in this.ActionSupportProdFacts)
                    actionSupportProdFact.Ratio = this.TotalActionRatio;
            }
        }

        /// <summary>
        /// Copies the TotalActionSupplyDrenchRatio to the all of the ActionSupportSupplyDrenchRatio.
        /// </summary>
        private void CopyToActionProdFactSupplyDrenchRatio()
        {
            if (this.ActionSupportProdFacts != null)
            {
                foreach (var actionSupportProdFact in this.ActionSupportProdFacts)
                    actionSupportProdFact.SupplyDrenchRatio = this.TotalActionSupplyDrenchRatio;
            }
        }

        /// <summary>
        /// Copy the total action quantity to all of the action prod facts
        /// </summary>
        internal virtual void CopyToActionProdFactQuantity()
        {
            // Opening an edit and flipping SimulateEditing marks the view as modified even when no
            // quantity ends up changing.
            if (this.EditState != Lanlavik.Data.EditState.EditInProgress)
            {
                this.BeginEdit();
                // The value of SimulateEditing has no meaning of its own; only the flip matters,
                // because it records a change.
                this.SimulateEditing = !this.SimulateEditing; // Changer pour déclencher l'état modifié
            }

            // Retrieve all the action plots to fetch their surface, in the view
            if (this.ActionSupportProdFacts != null)
            {
                // Returns after the edit has already been opened, so a view without an action is
                // still left in edit mode.
                var action = this.GetActionView();
                if (action == null)
                    return;
                // Pairs each support with the first action plot having the same SupportId and
                // keeps its converted worked surface. Supports without a matching plot are dropped
                // and keep their quantity. A plot with a null ConvertedWorkedSurface would make
                // Value throw here.
                var actionSupportPlots = this.ActionSupportProdFacts.Select(item => Tuple.Create(item, action.ActionPlots.FirstOrDefault(item2 => item2.SupportId == item.SupportId))).Where(item => item.Item2 != null).Select(item => Tuple.Create(item.Item1, item.Item2.ConvertedWorkedSurface.Value)).ToList();

                // DispatchQuantity receives the total, the action's converted surface and the
                // per-support surfaces in list order. The loop below reads result i for pair i.
                decimal[] dispatchedQuantities = ActionRule.DispatchQuantity(this.TotalActionQuantity, action.ConvertedSurface, actionSupportPlots.Select(item => item.Item2).ToArray(), 6);

                // Loop through it to retrieve its matching support
                for (int i = 0; i < actionSupportPlots.Count; i++)
                {
                    var currentActionSupportProdFactView = actionSupportPlots[i].Item1;
                    // The list index is what links each dispatched quantity back to its support.
                    var currentCalculatedQuantity = dispatchedQuantities[i];

                    // Update the quantity value, if it is different from the current value.
                    if (currentActionSupportProdFactView.Quantity != currentCalculatedQuantity) // That'll also trigger a cascade through the dependencies
                    {
                        // The support edit is opened and closed around the write so that the
                        // change is committed on that support row. Equal values are skipped, which
                        // avoids a needless change cascade.
                        currentActionSupportProdFactView.BeginEdit();
                        currentActionSupportProdFactView.Quantity = currentCalculatedQuantity;
                        currentActionSupportProdFactView.EndEdit();
                    }
                }
            }
        }

        /// <summary>
        /// Skips clones, which arrive with their values already set. Because every instance is
        /// subscribed to the static event, only the view being initialized acts.
        /// </summary>
        void ActionProdFactViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<TEntity, TEntityView> e)
        {
            if (e.Trigger == EntityInstancePropertyInitializedTrigger.EntityClone)
                return;

            if (ReferenceEquals(e.EntityView, this))
            {
				// The volume is computed first and the result is discarded; the call primes the
				// description. The three updates run in order because the ratio needs the summed
				// quantity and the drench ratio needs the ratio.
				this.CalculateDrenchVolumeByHa();
                e.EntityView.UpdateTotalActionQuantity();
                e.EntityView.UpdateTotalActionRatio();
                e.EntityView.UpdateTotalActionSupplyDrenchRatio();
            }
        }

        /// <summary>
        /// Reacts only to this view's own ratio and does nothing for post-treatment lines.
        /// </summary>
        void TotalActionRatioProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<TEntity, TEntityView, decimal> e)
        {
            if (!ReferenceEquals(e.EntityView, this) || this.IsPostTreatment)
                return;

            // Set here and released in finally, so the quantity and drench-ratio writes below
            // cannot re-enter the total handlers, even if an update throws.
            if (!this._isQuantityUpdating)
            {
                this._isQuantityUpdating = true;

                try
                {
                    // The total ratio goes to every support first. Each support then derives its
                    // own quantity and drench ratio from it, and the totals are rebuilt from those
                    // results.
                    this.CopyToActionProdFactRatio();

                    // The loop is skipped when there is no support list.
                    foreach (var supportProdFactView in this.ActionSupportProdFacts ?? Enumerable.Empty<TSupportEntityView>())
                    {
                        supportProdFactView.UpdateQuantity();
                        supportProdFactView.UpdateSupplyDrenchRatio();
                    }

                    // The total quantity becomes the sum of the support quantities, and the total
                    // drench ratio follows from the unchanged total ratio.
                    this.UpdateTotalActionQuantity();
                    this.UpdateTotalActionSupplyDrenchRatio();
                }
                finally
                {
                    this._isQuantityUpdating = false;
                }
            }
        }

        /// <summary>
        /// A drench ratio entered before a product is chosen is stored but triggers no
        /// recalculation; the supports' ratios and quantities are overwritten from it only
        /// afterwards.
        /// </summary>
        void TotalActionSupplyDrenchRatioProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<TEntity, TEntityView, decimal> e)
        {
			// Passing true copies the new total drench ratio to every support before their ratios
			// and quantities are re-derived.
			if (ReferenceEquals(e.EntityView, this) && !GuidHelper.IsNullOrEmpty(this.ProdFactId))
				this.UpdateSuppliesByDrenchByHa(true);
		}
        
        /// <summary>
        /// Mets à jour le support... par rapport a la dose
        /// </summary>
        public void UpdateSuppliesByDrenchByHa(bool copyToDetail)
		{
            // Post-treatment lines are left unchanged, and a call made while the guard is held
            // does nothing at all.
            if (this.IsPostTreatment)
                return;

            if (!this._isQuantityUpdating)
            {
                this._isQuantityUpdating = true;

                try
                {
                    // When false, each support keeps its own drench ratio and only ratios and
                    // quantities are re-derived from it.
                    if (copyToDetail == true)
                    {
						this.CopyToActionProdFactSupplyDrenchRatio();
                    }

				    if (this.ActionSupportProdFacts != null)
				    {
					    foreach (var supportProdFactView in this.ActionSupportProdFacts)
					    {
						    // Ratio is derived before quantity, because the quantity is computed
						    // from the ratio.
						    supportProdFactView.UpdateRatioByDrenchVolume();
                            supportProdFactView.UpdateQuantity();
					    }
				    }

				    // The total ratio comes from the total drench ratio, not from the support
				    // ratios, while the total quantity is the sum of the support quantities.
				    this.UpdateTotalActionRatioByDrenchVolume();
				    this.UpdateTotalActionQuantity();
                }
                finally
                {
                    this._isQuantityUpdating = false;
                }
            }
		}

		/// <summary>
		/// Updates the drench ratio based on the surface ratio.
		/// </summary>
		public void UpdateDrenchRatioBySurfaceRatio()
		{
			// A null support list leaves the total drench ratio unchanged as well, since its
			// update sits inside the same check.
			if (!this._isQuantityUpdating)
			{
				if (this.ActionSupportProdFacts != null)
				{
					this._isQuantityUpdating = true;

					try
					{
						foreach (var supportProdFactView in this.ActionSupportProdFacts)
						{
							supportProdFactView.UpdateSupplyDrenchRatio();
						}

						this.UpdateTotalActionSupplyDrenchRatio();
					}
					finally
					{
						this._isQuantityUpdating = false;
					}
				}
			}
		}

		/// <summary>
		/// Clears the supply drench ratio.
		/// </summary>
		public void ClearSupplyDrenchRatio()
		{
			// The total is zeroed while the guard is held, so the drench-ratio handler reaching
			// UpdateSuppliesByDrenchByHa does nothing and the ratios and quantities are not
			// recomputed from zero.
			if (!this._isQuantityUpdating)
			{
				this._isQuantityUpdating = true;

				try
				{
					// Zero is then copied to each support. The support-level SupplyDrenchRatio
					// handler does not check the guard, so each support may still re-derive its
					// ratio.
					this.TotalActionSupplyDrenchRatio = decimal.Zero;

					this.CopyToActionProdFactSupplyDrenchRatio();
				}
				finally
				{
					this._isQuantityUpdating = false;
				}
			}
		}
    
        /// <summary>
        /// Only this view's own total, and not on post-treatment lines. The new total is dispatched
        /// by surface and each support's ratios follow.
        /// </summary>
        void TotalActionQuantityProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<TEntity, TEntityView, decimal> e)
        {
            if (!ReferenceEquals(e.EntityView, this) || this.IsPostTreatment)
                return;

            if (!this._isQuantityUpdating)
            {
                this._isQuantityUpdating = true;

                try
                {
                    // CopyToActionProdFactQuantity also opens an edit and flips SimulateEditing if
                    // needed, so the view is marked modified.
                    this.CopyToActionProdFactQuantity();

                    // The totals for ratio and drench ratio are refreshed only when there is a
                    // support list.
                    if (this.ActionSupportProdFacts != null)
                    {
                        foreach (var supportProdFactView in this.ActionSupportProdFacts)
						{
                            supportProdFactView.UpdateRatio();
							supportProdFactView.UpdateSupplyDrenchRatio();
						}

                        this.UpdateTotalActionRatio();
                        this.UpdateTotalActionSupplyDrenchRatio();
                    }
                }
                finally
                {
                    this._isQuantityUpdating = false;
                }
            }
        }

        /// <summary>
        /// Fires for any support view of the matching generic type. The edited support derives its
        /// ratio and drench ratio, then all three totals are rebuilt in dependency order.
        /// </summary>
        void QuantityProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<TSupportEntity, TSupportEntityView, decimal> e)
        {
            if (this.IsPostTreatment)
                return;

            if (!this._isQuantityUpdating)
            {
                this._isQuantityUpdating = true;

                try
                {
                    // Example: a support quantity changed from 10 to 12 updates that support's
                    // ratio. The total quantity rises by 2, and the total ratio and drench ratio
                    // follow from it.
                    e.EntityView.UpdateRatio();
                    e.EntityView.UpdateSupplyDrenchRatio();

                    this.UpdateTotalActionQuantity();
                    this.UpdateTotalActionRatio();
                    this.UpdateTotalActionSupplyDrenchRatio();
                }
                finally
                {
                    this._isQuantityUpdating = false;
                }
            }
        }

        /// <summary>
        /// Same pattern as the quantity handler, but the support derives its drench ratio and
        /// quantity from the edited ratio.
        /// </summary>
        void RatioProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<TSupportEntity, TSupportEntityView, decimal> e)
        {
            if (this.IsPostTreatment)
                return;

            if (!this._isQuantityUpdating)
            {
                this._isQuantityUpdating = true;

                try
                {
                    // The drench ratio is updated before the quantity. Both depend only on the
                    // ratio that was just set.
                    e.EntityView.UpdateSupplyDrenchRatio();
                    e.EntityView.UpdateQuantity();

                    this.UpdateTotalActionQuantity();
                    this.UpdateTotalActionRatio();
                    this.UpdateTotalActionSupplyDrenchRatio();
                }
                finally
                {
                    this._isQuantityUpdating = false;
                }
            }
        }

		/// <summary>
		/// Checks neither the guard nor IsPostTreatment, so it also runs inside locked cascades
		/// such as CopyToActionProdFactSupplyDrenchRatio.
		/// </summary>
		private void SupplyDrenchRatioProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<TSupportEntity, TSupportEntityView, decimal> e)
        {
			e.EntityView.UpdateRatioByDrenchVolume();
        }

        /// <summary>
        /// Met a jour le support sous la dose et par rapport à la dose par hectare
        /// </summary>
        /// <param name="isQuantityKept"></param>
        /// <param name="isDetailed"></param>
        public virtual void UpdateActionSupportProdFactQuantity(bool isQuantityKept, bool isDetailed)
        {
            // Post-treatment lines and lines without supports return before any edit is opened or
            // the view is marked modified.
            if (this.IsPostTreatment)
                return;

            if (this.ActionSupportProdFacts == null) return;

            // If the guard is already held the recalculation is skipped, but the modified-state
            // toggle after the block can still run.
            if (!this._isQuantityUpdating)
            {
                this._isQuantityUpdating = true;

                try
                {
                    // When isQuantityKept is true, quantities are the reference and ratios follow;
                    // when false, support ratios are kept and quantities are recalculated.
                    this.BeginEdit();
                    if(isQuantityKept)
                    {
						// The drench volume is recomputed only for supply views. Other products
						// use whatever volume the description already holds.
						var actionView = this.GetActionView();
						if(actionView != null && actionView.ActionDescription != null && this is ActionSupplyView)
						{
							actionView.ActionDescription.CalculateDrenchVolumeByHa();
						}
						
                        // Not detailed: the total quantity is dispatched to the supports.
                        // Detailed: the supports' own quantities are summed into the total.
                        if (!isDetailed)
                        {//dose par ha et ssad taire par ha renseignées
                            //10
                            this.CopyToActionProdFactQuantity();
                        }
                        else
                        {//dose par ha et ssad tare par ha renseignée par le détail
                            //11
                            this.UpdateTotalActionQuantity();
                        }

                        //20
                        this.UpdateTotalActionRatio();
                        // The drench ratio must follow the ratio, since it is derived from it.
                        this.UpdateTotalActionSupplyDrenchRatio();

                        //30
                        if (!isDetailed)
                        {
                            // Undetailed lines then receive the same ratio and drench ratio on
                            // every support. Detailed lines keep their per-support values.
                            this.CopyToActionProdFactRatio();
							this.CopyToActionProdFactSupplyDrenchRatio();
                        }
                        
                        //40
                        foreach (var actionSupportProdFact in this.ActionSupportProdFacts)
                        {
                            // Undetailed supports rebuild their quantity from the copied ratio.
                            // Detailed supports instead derive their ratio and drench ratio from
                            // their own quantity.
                            if (!isDetailed)
                            {//dose par ha et ssad taire par ha renseignées
                                //41
							    actionSupportProdFact.UpdateQuantity();
                            }
                            else
                            {//dose par ha et ssad tare par ha renseignée par le détail
                                //42
							    actionSupportProdFact.UpdateRatio();
								actionSupportProdFact.UpdateSupplyDrenchRatio();
                            }
                        }
                    }
                    else
                    {//passages FIT
                        // In this branch support ratios are kept and quantities are derived from
                        // them, then summed into the totals.
                        var actionView = this.GetActionView();
						if (actionView != null && actionView.ActionDescription != null && this is ActionSupplyView)
						{
							// Passes 1 to the description's drench update, again only for supply
							// views.
							actionView.ActionDescription.UpdateActionDrench(1);
						}

                        // Unlike the other branch, the total drench ratio is not recomputed here.
                        foreach (var actionSupportProdFact in this.ActionSupportProdFacts)
                        {
                            actionSupportProdFact.UpdateQuantity();
                        }

                        this.UpdateTotalActionQuantity();
                        this.UpdateTotalActionRatio();
                    }
                }
                finally
                {
                    this._isQuantityUpdating = false;
                }
            }

            // Marks the view modified by flipping SimulateEditing, but only once it is initialized
            // and not already being modified.
            if (this.IsModifying == false
                && this.IsInitialized == true)
            {
                this.BeginEdit();
			    this.SimulateEditing = !this.SimulateEditing; // Changer pour déclencher l'état modifié
            }
		}

		/// <summary>
		/// Vérifie si les quantités des supports sont égales à la quantité totale
		/// </summary>
		/// <returns></returns>
		public bool AreSupportQuantitiesAndTotalActionQuantityEqual()
		{
			// Compares only the sum with the total. A null or empty list gives a sum of zero, so
			// the result is true only when the total is zero.
			var result = false;

			decimal sumActionSupportProdFactsWithSimilarSupportIDQuantities = 0;
			// Example: supports 2 and 3 against a total of 5 return true; against a total of 6
			// they return false.
			if(this.ActionSupportProdFacts != null)
				sumActionSupportProdFactsWithSimilarSupportIDQuantities = this.ActionSupportProdFacts.Sum(item => item.Quantity);

			// Il faut vérifier que les quantités des supports de la vue de produit sont bien toutes renseignées et que la somme de ces quantités est égale à la quantité totale
			if (this.TotalActionQuantity == sumActionSupportProdFactsWithSimilarSupportIDQuantities)
				result = true;

			return result;
		}

        /// <summary>
        /// Asks the parent view, so the lookup climbs the chain of IActionDependencyInfo parents
        /// until one answers. It returns null as soon as a parent does not implement the interface.
        /// </summary>
        public ActionView GetActionView()
        {
            // Called on every read of IsPostTreatment, IsDetailed and ActionDrenchVolumeByHa, so
            // each of these walks the parent chain again.
            var parentDependencyInfo = this.ParentView as IActionDependencyInfo;
            if (parentDependencyInfo != null)
                return parentDependencyInfo.GetActionView();

            return null;
        }

        /// <summary>
        /// Delegates upward in the same way as GetActionView and returns null when no parent
        /// implements the interface.
        /// </summary>
        public ActionPlotView GetActionPlotView(Guid supportId)
        {
            var parentDependencyInfo = this.ParentView as IActionDependencyInfo;
            if (parentDependencyInfo != null)
                return parentDependencyInfo.GetActionPlotView(supportId);

            return null;
        }

        /// <summary>
        /// Empty means no product has been chosen. That gates both the drench-ratio recalculation
        /// and the Create/Modify right.
        /// </summary>
        public Guid ProdFactId
        {
            get
            {
                return this.GetValue(ActionProdFactView<TEntity, TEntityView, TSupportEntity, TSupportEntityView>.ProdFactIdProperty);
            }
            set
            {
                this.SetValue(ActionProdFactView<TEntity, TEntityView, TSupportEntity, TSupportEntityView>.ProdFactIdProperty, value);
            }
        }

        public Guid ActionId
        {
            get
            {
                return this.GetValue(ActionProdFactView<TEntity, TEntityView, TSupportEntity, TSupportEntityView>.ActionIdProperty);
            }
            set
            {
                this.SetValue(ActionProdFactView<TEntity, TEntityView, TSupportEntity, TSupportEntityView>.ActionIdProperty, value);
            }
        }

        /// <summary>
        /// Toggled only to create a change that puts the view in a modified state; its actual value
        /// is not read anywhere in this class.
        /// </summary>
        public Boolean SimulateEditing
        {
            get
            {
                return this.GetValue(ActionProdFactView<TEntity, TEntityView, TSupportEntity, TSupportEntityView>.SimulateEditingProperty);
            }
            set
            {
                this.SetValue(ActionProdFactView<TEntity, TEntityView, TSupportEntity, TSupportEntityView>.SimulateEditingProperty, value);
            }
        }

        /// <summary>
        /// Read-only here, and possibly null. The support rows are managed through the list
        /// descriptor, not replaced through this property.
        /// </summary>
        public ListView<TSupportEntityView> ActionSupportProdFacts
        {
            get
            {
                return this.GetValue(ActionProdFactView<TEntity, TEntityView, TSupportEntity, TSupportEntityView>.ActionSupportProdFactsProperty);
            }
        }
    }
}
