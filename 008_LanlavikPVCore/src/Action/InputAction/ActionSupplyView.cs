/*
 * Presents one supply line of an action (a product applied to one or more plots) as an editable
 * view, and keeps its totals and its per-plot child views (ActionSupportProdFacts) in step. All
 * property descriptors are static, so every handler the constructor subscribes fires for changes
 * on any ActionSupplyView or support view; most handlers first check that the event concerns this
 * instance. Quantity, post-treatment dose and post-treatment quantity changes cascade through
 * ActionPostTreatmentUIRule between the totals and the supports, guarded by the shared
 * _isQuantityUpdating flag so a cascade does not re-enter itself. Intake doses flow down from the
 * supply to the supports on user edits and back up as a surface-weighted average. Lookups for
 * supplies, units, operations and targets are created lazily from Module and drive the many
 * RightType, tooltip and icon properties bound to grid cells.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Lanlavik;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using RoundKind = Lanlavik.Math.RoundKind;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Weather;
using Lanlavik.PV.Core.Action.CuadernoAction;
using Lanlavik.PV.Core.Action.PostTreatment;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Right;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Supply.Phyto;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using Lanlavik.Progiciel.Windows;

namespace Lanlavik.PV.Core.Action.InputAction
{
    /// <summary>
    /// Typed on the generic base with ActionSupply as the entity,
    /// ActionSupportSupply/ActionSupportSupplyView as the per-support child rows, and inherits
    /// ProdFactId, ActionSupportProdFacts, TotalActionQuantity, TotalActionRatio and
    /// IsPostTreatment from it.
    /// </summary>
    public class ActionSupplyView : ActionProdFactView<ActionSupply, ActionSupplyView, ActionSupportSupply, ActionSupportSupplyView>
	{
        #region Initialization



        /// <summary>
        /// Subscribes this instance to static descriptors shared by every ActionSupplyView, so each
        /// handler is called for changes on other instances too and must filter on e.EntityView.
        /// The three support-level subscriptions at the end listen to ActionSupportSupplyView
        /// descriptors, which lets the supply react when one plot's quantity or post-treatment data
        /// is edited.
        /// </summary>
        public ActionSupplyView()
        {
            ((UpdatablePropertyDescriptor<ActionSupply, ActionSupplyView, EntityKey>)ActionSupplyTargetIdProperty).Changed += new EventHandler<UpdatablePropertyChangedEventArgs<ActionSupply, ActionSupplyView, EntityKey>>(ActionSupplyTargetIdProperty_Changed);
            // Initialized runs once the view is bound to its entity and fills the derived values
            // that are not persisted: ApprovedRatio and the post-treatment totals.
            ActionProdFactViewInstance.Initialized += new EventHandler<EntityInstancePropertyInitializedEventArgs<ActionSupply, ActionSupplyView>>(ActionProdFactViewInstance_Initialized);
            // Validating adds the supply-level business checks to the save validation result.
            ActionProdFactViewInstance.Validating += new EventHandler<EntityInstancePropertyValidatingEventArgs<ActionSupply, ActionSupplyView>>(ActionProdFactViewInstance_Validating);
			((UpdatablePropertyDescriptor<ActionSupply, ActionSupplyView, decimal?>)GlobalPersistenceProperty).Changing += GlobalPersistenceProperty_Changing;

            ((UpdatablePropertyDescriptor<ActionSupply, ActionSupplyView, decimal?>)ActionIntakeDoseNProperty).Changed += ActionIntakeDoseProperty_Changed;
            ((UpdatablePropertyDescriptor<ActionSupply, ActionSupplyView, decimal?>)ActionIntakeDosePProperty).Changed += ActionIntakeDoseProperty_Changed;
            ((UpdatablePropertyDescriptor<ActionSupply, ActionSupplyView, decimal?>)ActionIntakeDoseKProperty).Changed += ActionIntakeDoseProperty_Changed;
            ((UpdatablePropertyDescriptor<ActionSupply, ActionSupplyView, decimal?>)ActionIntakeDoseCaProperty).Changed += ActionIntakeDoseProperty_Changed;
            ((UpdatablePropertyDescriptor<ActionSupply, ActionSupplyView, decimal?>)ActionIntakeDoseMGProperty).Changed += ActionIntakeDoseProperty_Changed;
            ((UpdatablePropertyDescriptor<ActionSupply, ActionSupplyView, decimal?>)ActionIntakeDoseSProperty).Changed += ActionIntakeDoseProperty_Changed;


			((UpdatablePropertyDescriptor<ActionSupply, ActionSupplyView, bool>)IsCollapsedProperty).Changed += IsCollapsedProperty_Changed;
            ((UpdatablePropertyDescriptor<ActionSupply, ActionSupplyView, Guid>)ProdFactIdProperty).Changed += ProdFactIdProperty_Changed;
            ((UpdatablePropertyDescriptor<ActionSupply, ActionSupplyView, FertiElements>)FertiElementProperty).Changing += FertiElementProperty_Changing;

            ((UpdatablePropertyDescriptor<ActionSupply, ActionSupplyView, decimal>)TotalPostTreatmentDoseProperty).Changed += TotalPostTreatmentDoseProperty_Changed;
            ((UpdatablePropertyDescriptor<ActionSupply, ActionSupplyView, decimal>)TotalPostTreatmentQuantityProperty).Changed += TotalPostTreatmentQuantityProperty_Changed;
            ((UpdatablePropertyDescriptor<ActionSupply, ActionSupplyView, decimal>)TotalActionQuantityProperty).Changed += TotalActionQuantityProperty_Changed;
			((UpdatablePropertyDescriptor<ActionSupportSupply, ActionSupportSupplyView, decimal>)ActionSupportSupplyView.QuantityProperty).Changed += QuantityProperty_Changed;
			((UpdatablePropertyDescriptor<ActionSupportSupply, ActionSupportSupplyView, decimal>)ActionSupportSupplyView.PostTreatmentDoseProperty).Changed += PostTreatmentDoseProperty_Changed;
			((UpdatablePropertyDescriptor<ActionSupportSupply, ActionSupportSupplyView, decimal>)ActionSupportSupplyView.PostTreatmentQuantityProperty).Changed += PostTreatmentQuantityProperty_Changed;
		}

        /// <summary>
        /// The rule check runs only once a product is chosen; an empty ProdFactId means an
        /// unfinished line and produces no violations from here.
        /// </summary>
        private void ActionProdFactViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<ActionSupply, ActionSupplyView> e)
        {
            if (!GuidHelper.IsNullOrEmpty(e.EntityView.ProdFactId))
            {
                ActionRule actionRule = new ActionRule();
                // Checks the entity being edited (UpdatingEntity) rather than the view, and writes
                // any violation into the shared BusinessResult so it blocks validation alongside
                // other rules.
                actionRule.CheckActionSupply(e.EntityView.UpdatingEntity, e.BusinessResult);
            }
        }

        /// <summary>
        /// Reacts when the selected target (crop pest or usage line) of this supply changes,
        /// copying the target's ids and recomputing the ratios that depend on its approved dose.
        /// </summary>
        private void ActionSupplyTargetIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionSupply, ActionSupplyView, EntityKey> e)
        {
            // The descriptor is static, so without this check selecting a target on one line would
            // rewrite the cells of every other line.
            if (!ReferenceEquals(e.EntityView, this))
                return;

            // Si on efface la cible courante de la fiche, les cellules concernées sont effacées
            if (e.CurrentValue == null)
            {
                // Clearing the target also clears Pmg, TargetId, TreatmentKindId and ApprovedRatio
                // and sets TotalActionRatio to zero, so no dose from the previous target stays on
                // the line.
                Pmg = null;
                TargetId = null;
                TreatmentKindId = null;
                TotalActionRatio = 0m;
                ApprovedRatio = null;
            }
            else
            {
                // The EntityKey value is resolved through the target lookup; if the key no longer
                // matches a lookup entry nothing is copied, but caution flags are still refreshed
                // below.
                var actionSupplyTarget = LookupActionSupplyTargetDataProviderDescription.GetEntity((EntityKey)e.CurrentValue);
                if (actionSupplyTarget != null)
                {
                    TargetId = actionSupplyTarget.TargetId;
                    TreatmentKindId = actionSupplyTarget.TreatmentKindId;
                    // Null here means the target is dosed per litre and the action has no drench
                    // volume per hectare, so no ratio can be derived; zero means no usable
                    // approved dose.
                    var totalActionRatio = GetTotalActionRatio(e.EntityView);
                    ApprovedRatio = e.EntityView.GetApprovedRatio();
                    // The approved dose is copied into TotalActionRatio only when the user setting
                    // equals 1; otherwise the user's own ratio is kept and only ApprovedRatio is
                    // refreshed.
                    if (SettingsManager.GetSettings<ActionSettings>().ActionUserSettings.IsPhytoDoseInitialized == 1)
                    {
                        TotalActionRatio = totalActionRatio ?? 0;
                    }
                    if (null == totalActionRatio)
                    {
                        // Reports the missing drench volume on the parent action view; with the
                        // setting enabled, TotalActionRatio has already been set to 0 by the ??
                        // above.
                        GetActionView().ThrowDrenchVolumeRequiredError();
                    }
                }
            }
            ((ActionSupplyView)sender).UpdateHasCaution();
        }

        /// <summary>
        /// Sets the HasCaution flag of each support by asking the phyto service whether the
        /// product, target, crop and treatment kind combination has a known usage. Callers must
        /// have set TargetId and the supports first; with no supports nothing happens.
        /// </summary>
        public void UpdateHasCaution()
        {
            if (ActionSupportProdFacts == null)
            {
                return;
            }
            // Without a target no usage can be checked, so all caution flags are cleared rather
            // than left from a previous target.
            if (!TargetId.HasValue)
            {
                foreach (var actionSupportSupplyView in ActionSupportProdFacts)
                {
                    actionSupportSupplyView.HasCaution = false;
                }
            }
            else
            {
                // No product lookup entry means no phyto id to query; the flags are then left as
                // they were.
                if (CurrentSupply == null)
                {
                    return;
                }
                Guid phytoId = CurrentSupply.Id;
                Guid treatmentKindId = Guid.Empty;
                // TreatmentKindId is read from the target key's components; when the key or that
                // component is missing Guid.Empty is used in every tuple, so the service is still
                // queried.
                if (ActionSupplyTargetId != null && ActionSupplyTargetId["TreatmentKindId"] != null)
                {
                    treatmentKindId = (Guid)ActionSupplyTargetId["TreatmentKindId"];
                }
                // One tuple per support with a plot, deduplicated, so plots that share a crop cost
                // a single lookup: three plots on wheat and one on barley give two tuples.
                var filterTuples = ActionSupportProdFacts.Where(item => item.CurrentPlot != null).Select(item =>
                    new Tuple<Guid, Guid, Guid, Guid>(phytoId, TargetId.Value, item.CurrentPlot.CropId, treatmentKindId)).Distinct().ToList();
                // A single batched call returns a dictionary keyed by the same four-part tuple;
                // CheckBusinessResult reports its errors before Value is read.
                var businessResult = ServiceProviderHelper<IInputPhytoService>.Instance.HasUsage(filterTuples);
                CheckBusinessResult(businessResult);
                // Supports without a plot, or whose tuple is missing from the returned dictionary,
                // keep their previous HasCaution value.
                foreach (var actionSupportSupplyView in ActionSupportProdFacts)
                {
                    if (actionSupportSupplyView.CurrentPlot != null)
                    {
                        var key = new Tuple<Guid, Guid, Guid, Guid>(phytoId, TargetId.Value, actionSupportSupplyView.CurrentPlot.CropId, treatmentKindId);
                        if (businessResult.Value.ContainsKey(key))
                        {
                            actionSupportSupplyView.HasCaution = businessResult.Value[key];
                        }
                    }
                }
            }
        }

        #endregion



		#region Add supply view



		/// <summary>
		/// When one support's quantity changes in post-treatment mode, recomputes that support's
		/// post-treatment dose, then the action's total quantity, then the total post-treatment
		/// dose, in that order because each step reads the previous one.
		/// </summary>
		private void QuantityProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionSupportSupply, ActionSupportSupplyView, decimal> e)
		{

            // The flag stops the changes made below (which raise their own Changed events) from
            // re-entering this or the other quantity handlers.
            if (!_isQuantityUpdating && IsPostTreatment)
            {
                _isQuantityUpdating = true;

                try
                {
                    ActionPostTreatmentUIRule.UpdatePostTreatmentDose(e.EntityView);
                    UpdateTotalActionQuantity();
                    ActionPostTreatmentUIRule.UpdateTotalPostTreatmentDose(this);
                }
                finally
                {
                    // Reset in finally so an exception in a rule does not leave every later
                    // quantity edit ignored.
                    _isQuantityUpdating = false;
                }
            }
		}

        /// <summary>
        /// When the total quantity of this supply changes in post-treatment mode, recomputes the
        /// total post-treatment dose and then redistributes the total to each support.
        /// </summary>
        private void TotalActionQuantityProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionSupply, ActionSupplyView, decimal> e)
        {
            if (ReferenceEquals(e.EntityView, this) && !_isQuantityUpdating && IsPostTreatment)
            {
                _isQuantityUpdating = true;
                // The total dose is refreshed before the loop because the per-support dose
                // computed below depends on the new totals.
                ActionPostTreatmentUIRule.UpdateTotalPostTreatmentDose(this);
                foreach (ActionSupportSupplyView actionSupportSupplyView in e.EntityView.ActionSupportProdFacts)
                {
                    // Each support is put into edit mode before its values are rewritten, so the
                    // change is part of an editable transaction on that row.
                    actionSupportSupplyView.BeginEdit();
                    // Quantity is spread across supports first, and each support's post-treatment
                    // dose is then derived from its new quantity.
                    ActionPostTreatmentUIRule.UpdateQuantityByRepartition(actionSupportSupplyView);
                    ActionPostTreatmentUIRule.UpdatePostTreatmentDose(actionSupportSupplyView);
                }
                _isQuantityUpdating = false;
            }
        }

        /// <summary>
        /// A support's post-treatment dose edit drives the support quantity, then the total
        /// quantity as a sum of supports, then the total post-treatment dose. Unlike the total-side
        /// handlers, this runs whether or not IsPostTreatment is set.
        /// </summary>
        private void PostTreatmentDoseProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionSupportSupply, ActionSupportSupplyView, decimal> e)
		{
            if (!_isQuantityUpdating)
            {
                _isQuantityUpdating = true;

                try
                {
                    // Opens editing on the changed support so the quantity written back by the
                    // rule lands in the same edit.
                    e.EntityView.BeginEdit();
                    ActionPostTreatmentUIRule.UpdateQuantityByPostTreatmentData(e.EntityView);
                    ActionPostTreatmentUIRule.UpdateTotalActionQuantityBySum(this);
                    ActionPostTreatmentUIRule.UpdateTotalPostTreatmentDose(this);
                }
                finally
                {
                    _isQuantityUpdating = false;
                }
            }
		}

		/// <summary>
		/// A support's post-treatment quantity edit follows the same chain as a dose edit, with the
		/// total post-treatment quantity also recomputed before the total dose, because the dose
		/// total reads the quantity total.
		/// </summary>
		private void PostTreatmentQuantityProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionSupportSupply, ActionSupportSupplyView, decimal> e)
		{
            if (!_isQuantityUpdating)
            {
                _isQuantityUpdating = true;

                try
                {
                    ActionPostTreatmentUIRule.UpdateQuantityByPostTreatmentData(e.EntityView);
                    ActionPostTreatmentUIRule.UpdateTotalActionQuantityBySum(this);
                    ActionPostTreatmentUIRule.UpdateTotalPostTreatmentQuantity(this);
                    ActionPostTreatmentUIRule.UpdateTotalPostTreatmentDose(this);
                }
                finally
                {
                    _isQuantityUpdating = false;
                }
            }
		}

		/// <summary>
		/// Editing the total post-treatment quantity of this supply recomputes the total action
		/// quantity, then pushes the total down to each support's post-treatment quantity and
		/// recomputes that support's quantity.
		/// </summary>
		private void TotalPostTreatmentQuantityProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionSupply, ActionSupplyView, decimal> e)
		{
            if (ReferenceEquals(e.EntityView, this) && !_isQuantityUpdating && IsPostTreatment)
            {
                _isQuantityUpdating = true;

                try
                {
                    // This view is put in edit mode before the rule writes TotalActionQuantity;
                    // that write raises TotalActionQuantityProperty_Changed, which returns at once
                    // because the flag is already set.
                    BeginEdit();

                    ActionPostTreatmentUIRule.UpdateTotalActionQuantityByPostTreatmentData(this);

                    foreach (ActionSupportSupplyView actionSupportSupplyView in e.EntityView.ActionSupportProdFacts)
                    {
                        actionSupportSupplyView.BeginEdit();
                        // Post-treatment quantity is distributed first, and the support quantity
                        // is then derived from it, the reverse of the order used when the total
                        // quantity changes.
                        ActionPostTreatmentUIRule.UpdatePostTreatmentQuantityByRepartition(actionSupportSupplyView);
                        ActionPostTreatmentUIRule.UpdateQuantityByPostTreatmentData(actionSupportSupplyView);
                    }
                }
                finally
                {
                    _isQuantityUpdating = false;
                }
            }
		}

		/// <summary>
		/// Editing the total post-treatment dose recomputes the total action quantity, copies the
		/// dose to the supports as their treatment dose, then recomputes quantities; this runs
		/// outside post-treatment mode as well.
		/// </summary>
		private void TotalPostTreatmentDoseProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionSupply, ActionSupplyView, decimal> e)
		{
            if (ReferenceEquals(e.EntityView, this) && !_isQuantityUpdating)
            {
                _isQuantityUpdating = true;

                try
                {
                    BeginEdit();

                    ActionPostTreatmentUIRule.UpdateTotalActionQuantityByPostTreatmentData(this);
                    ActionPostTreatmentUIRule.SetActionProdFactTreatmentDose(this);
                    ActionPostTreatmentUIRule.UpdateQuantityByPostTreatmentData(this);
                }
                finally
                {
                    _isQuantityUpdating = false;
                }
            }
		}

        /// <summary>
        /// Computes derived values on initialization; ApprovedRatio is set on e.EntityView, which
        /// is the instance being initialized, not necessarily this.
        /// </summary>
        private void ActionProdFactViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<ActionSupply, ActionSupplyView> e)
        {
            // ApprovedRatio is a view-only property, so it has to be recalculated from the target
            // lookup each time the view is loaded.
            e.EntityView.ApprovedRatio = e.EntityView.GetApprovedRatio();
            ActionPostTreatmentUIRule.UpdateTotalPostTreatmentQuantity(e.EntityView);
            ActionPostTreatmentUIRule.UpdateTotalPostTreatmentDose(e.EntityView);
        }

        /// <summary>
        /// Permet d'initialiser les post-treatment quantité avec les dernières valeurs
        /// </summary>
        /// <param name="newSupportIds">Supports issus de CopyActionPlot ; null sinon</param>
        public void InitializePostTreatmentQuantities(IEnumerable<Guid> newSupportIds = null)
        {
            // The flag is held for the whole loop so the per-support writes do not each trigger
            // the support-level cascades; if an update is already running the call does nothing.
            if (ActionSupportProdFacts != null && !_isQuantityUpdating)
            {
                _isQuantityUpdating = true;

                foreach (ActionSupportSupplyView actionSupportSupplyView in ActionSupportProdFacts)
                {
                    // newSupportIds peut être null dans le cadre d'un excel ou bien d'une application au cours du pass
                    if (newSupportIds == null || newSupportIds.Contains(actionSupportSupplyView.SupportId))
                    {
                        // BeginEdit is called only when the row is not already editing, so an edit
                        // started by the caller is continued rather than restarted.
                        if (!actionSupportSupplyView.IsEditing)
                        {
                            actionSupportSupplyView.BeginEdit();
                        }
                        actionSupportSupplyView.PostTreatmentQuantity = ActionPostTreatmentUIRule.CalcPostTreatmentQuantity(actionSupportSupplyView);
                        // A support whose computed post-treatment quantity is 0 or less gets a
                        // dose of 0 instead of the total dose, so a plot with nothing to treat
                        // shows no dose.
                        if (actionSupportSupplyView.PostTreatmentQuantity > 0)
                        {
                            actionSupportSupplyView.PostTreatmentDose = TotalPostTreatmentDose;
                        }
                        else
                        {
                            actionSupportSupplyView.PostTreatmentDose = 0;
                        }
                        ActionPostTreatmentUIRule.UpdateQuantityByPostTreatmentData(actionSupportSupplyView);
                    }
                }

                // Totals are rebuilt in this order because the total post-treatment dose reads
                // both the summed quantity and the total post-treatment quantity.
                ActionPostTreatmentUIRule.UpdateTotalActionQuantityBySum(this);
                ActionPostTreatmentUIRule.UpdateTotalPostTreatmentQuantity(this);
                ActionPostTreatmentUIRule.UpdateTotalPostTreatmentDose(this);
                _isQuantityUpdating = false;
            }
        }

        #endregion Add supply view

        #region Events

        /// <summary>
        /// Returns the enclosing action view when the parent implements IActionDependencyInfo, and
        /// null otherwise; many members below call this and use the result without a null check.
        /// </summary>
        public ActionView GetActionView()
        {
            if (ParentView is IActionDependencyInfo actionDependencyInfo)
			{
				return actionDependencyInfo.GetActionView();
			}

            return null;
        }

        /// <summary>
        /// Conversion used by the base class, obtained from the supply lookup for the current
        /// product.
        /// </summary>
        protected override decimal ConversionFactor
        {
            get { return LookupSupplyDataProviderDescription.GetConversionForWaterSupply(ProdFactId); }
        }

        /// <summary>
        /// Recomputed when this supply's N intake dose or any support's N intake dose changes,
        /// because the text compares the per-support doses after intake.
        /// </summary>
        [DependOn(nameof(ActionIntakeDoseN))]
        [DependOn(nameof(ActionSupportProdFacts) + "[AnyItems]." + nameof(ActionSupportSupplyView.ActionIntakeDoseN))]
        public string DoseAfterIntakeN
        {
            get { return GetDoseAfterIntake(FertiElements.N); }
        }

        [DependOn(nameof(ActionIntakeDoseP))]
        [DependOn(nameof(ActionSupportProdFacts) + "[AnyItems]." + nameof(ActionSupportSupplyView.ActionIntakeDoseP))]
        public string DoseAfterIntakeP
        {
            get { return GetDoseAfterIntake(FertiElements.P); }
        }

        [DependOn(nameof(ActionIntakeDoseK))]
        [DependOn(nameof(ActionSupportProdFacts) + "[AnyItems]." + nameof(ActionSupportSupplyView.ActionIntakeDoseK))]
        public string DoseAfterIntakeK
        {
            get { return GetDoseAfterIntake(FertiElements.K); }
        }

        [DependOn(nameof(ActionIntakeDoseCa))]
        [DependOn(nameof(ActionSupportProdFacts) + "[AnyItems]." + nameof(ActionSupportSupplyView.ActionIntakeDoseCa))]
        public string DoseAfterIntakeCa
        {
            get { return GetDoseAfterIntake(FertiElements.Ca); }
        }

        [DependOn(nameof(ActionIntakeDoseMG))]
        [DependOn(nameof(ActionSupportProdFacts) + "[AnyItems]." + nameof(ActionSupportSupplyView.ActionIntakeDoseMG))]
        public string DoseAfterIntakeMG
        {
            get { return GetDoseAfterIntake(FertiElements.MG); }
        }

        [DependOn(nameof(ActionIntakeDoseS))]
        [DependOn(nameof(ActionSupportProdFacts) + "[AnyItems]." + nameof(ActionSupportSupplyView.ActionIntakeDoseS))]
        public string DoseAfterIntakeS
        {
            get { return GetDoseAfterIntake(FertiElements.S); }
        }

        /// <summary>
        /// Set from outside; it is reset to 0 whenever the product changes and is added back to the
        /// stock in AvailableEffluentStock.
        /// </summary>
        public decimal? InitialSupplyQuantity { get; set; }

        /// <summary>
        /// Theoretical effluent stock after this action, recalculated when the quantity or the
        /// product changes.
        /// </summary>
        [DependOn(nameof(TotalActionQuantity))]
        [DependOn(nameof(ProdFactId))]
        public decimal? AvailableEffluentStock
        {
            get
            {
                decimal? result = null;

                if (!GuidHelper.IsNullOrEmpty(ProdFactId))
                {
                    var supply = LookupSupplyDataProviderDescription.GetEntity(ProdFactId);

                    // Only the two organic fertiliser kinds (effluent and waste) have a stock
                    // shown here; for other products or no product the result stays null.
                    if (supply != null && (supply.SupplyKindId == int.Parse(EnumHelper.GetDataValue(SupplyKinds.OrganicFertilizer_Effluent), CultureInfo.InvariantCulture) || supply.SupplyKindId == int.Parse(EnumHelper.GetDataValue(SupplyKinds.OrganicFertilizer_Waste), CultureInfo.InvariantCulture)))
                    {
                        // Le stock théorique n'est pas impacté par la date de l'action. On le calcule donc sans rééchantillonnage.
                        result = supply.Stock.GetValueOrDefault() + InitialSupplyQuantity - TotalActionQuantity;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// View-only totals used in post-treatment mode; they are computed by
        /// ActionPostTreatmentUIRule and their Changed handlers push edits down to the supports.
        /// </summary>
        public static readonly ViewValueProperty<ActionSupply, ActionSupplyView, decimal> TotalPostTreatmentQuantityProperty =
            new ViewValueProperty<ActionSupply, ActionSupplyView, decimal>(nameof(TotalPostTreatmentQuantity));

        public static readonly ViewValueProperty<ActionSupply, ActionSupplyView, decimal> TotalPostTreatmentDoseProperty =
            new ViewValueProperty<ActionSupply, ActionSupplyView, decimal>(nameof(TotalPostTreatmentDose));

        public decimal TotalPostTreatmentQuantity
        {
            get { return GetValue(TotalPostTreatmentQuantityProperty); }
            set { SetValue(TotalPostTreatmentQuantityProperty, value); }
        }

		public decimal TotalPostTreatmentDose
		{
			get { return GetValue(TotalPostTreatmentDoseProperty); }
			set { SetValue(TotalPostTreatmentDoseProperty, value); }
		}

		/// <summary>
		/// Italic when at least one support has an intake before winter, in which case the N figure
		/// shown may come from the before-winter dose (see UpdateActionIntakeDose).
		/// </summary>
		[DependOn(nameof(ProdFactId))]
		[DependOn(nameof(ActionSupportProdFacts) + "[AnyItems]." + nameof(ActionSupportSupplyView.ActionIntakeNCellFontStyle))]
		public FontStyle ActionIntakeNCellFontStyle
		{
			get
			{
				if (HasIntakeBeforeWinter)
					return FontStyles.Italic;
				else
					return FontStyles.Normal;
			}
		}

        /// <summary>
        /// Mise en forme des cellules des doses d'apports
        /// </summary>
        [DependOn(nameof(ActionSupportProdFacts) + "[AnyItems]." + nameof(ActionSupportSupplyView.IntakeDoseCellRightTypeN))]
        [DependOn(nameof(ProdFactId))]
        public RightType IntakeDoseCellRightTypeN
        {
            get
            {
                // Each of the six element cells delegates to GetActionIntakeDoseCellRightType, so
                // they share the same rule and differ only in the element passed.
                return GetActionIntakeDoseCellRightType(FertiElements.N);
            }
        }

        [DependOn(nameof(ActionSupportProdFacts) + "[AnyItems]." + nameof(ActionSupportSupplyView.IntakeDoseCellRightTypeP))]
        [DependOn(nameof(ProdFactId))]
        public RightType IntakeDoseCellRightTypeP
        {
            get
            {
                return GetActionIntakeDoseCellRightType(FertiElements.P);
            }
        }

        [DependOn(nameof(ActionSupportProdFacts) + "[AnyItems]." + nameof(ActionSupportSupplyView.IntakeDoseCellRightTypeK))]
        [DependOn(nameof(ProdFactId))]
        public RightType IntakeDoseCellRightTypeK
        {
            get
            {
                return GetActionIntakeDoseCellRightType(FertiElements.K);
            }
        }

        [DependOn(nameof(ActionSupportProdFacts) + "[AnyItems]." + nameof(ActionSupportSupplyView.IntakeDoseCellRightTypeCa))]
        [DependOn(nameof(ProdFactId))]
        public RightType IntakeDoseCellRightTypeCa
        {
            get
            {
                return GetActionIntakeDoseCellRightType(FertiElements.Ca);
            }
        }

        [DependOn(nameof(ActionSupportProdFacts) + "[AnyItems]." + nameof(ActionSupportSupplyView.IntakeDoseCellRightTypeMG))]
        [DependOn(nameof(ProdFactId))]
        public RightType IntakeDoseCellRightTypeMG
        {
            get
            {
                return GetActionIntakeDoseCellRightType(FertiElements.MG);
            }
        }

        [DependOn(nameof(ActionSupportProdFacts) + "[AnyItems]." + nameof(ActionSupportSupplyView.IntakeDoseCellRightTypeS))]
        [DependOn(nameof(ProdFactId))]
        public RightType IntakeDoseCellRightTypeS
        {
            get
            {
                return GetActionIntakeDoseCellRightType(FertiElements.S);
            }
        }

        /// <summary>
        /// Mise en forme des cellules origine et date du traitement
        /// </summary>
        [DependOn(nameof(ProdFactId))]
        public RightType TreatmentOriginAndDateCellOverrideRightType
        {
            get
            {
                // Treatment origin and date are editable only for seed products; no product or a
                // lookup miss leaves them read-only.
                var sel = LookupSupplyDataProviderDescription.GetEntity(ProdFactId);
                if (sel != null && sel.SupplyCategory == SupplyCategories.Seed) return RightType.FullAccess;

                return RightType.Read;
            }
        }

        /// <summary>
        /// Mise en forme de la cellule du traitement de l'effluent
        /// </summary>
        [DependOn(nameof(ProdFactId))]
        public RightType EffluentTreatmentCellOverrideRightType
        {
            get
            {
                // Editable only when a product is chosen and its supply kind is one of the organic
                // kinds listed by CuadernoActionRule.
                if (GuidHelper.IsEqual(ProdFactId, Guid.Empty) == false && CuadernoActionRule.GetOrganicSupplyKinds().Contains(CurrentSupply.SupplyKindId))
                    return RightType.FullAccess;

                return RightType.Read;
            }
        }

        /// <summary>
        /// Obtient le tooltip de la cellule de la dose d'apport N
        /// </summary>
        public string IntakeDoseNTooltip
        {
            get
            {
                // Si la dose d'apport N contient une erreur, pas de tooltip
                if (PropertiesViolations[nameof(ActionIntakeDoseN)] != null)
                {
                    return string.Empty;
                }

                return GetActionIntakeDoseToolTip(FertiElements.N);
            }
        }

        public string DoseAfterIntakeNTooltip
        {
            get
            {
                return GetDoseAfterIntakeToolTip(FertiElements.N);
            }
        }

        public string IntakeDosePTooltip
        {
            get
            {
                return GetActionIntakeDoseToolTip(FertiElements.P);
            }
        }

        public string DoseAfterIntakePTooltip
        {
            get
            {
                return GetDoseAfterIntakeToolTip(FertiElements.P);
            }
        }

        public string IntakeDoseKTooltip
        {
            get
            {
                return GetActionIntakeDoseToolTip(FertiElements.K);
            }
        }

        public string DoseAfterIntakeKTooltip
        {
            get
            {
                return GetDoseAfterIntakeToolTip(FertiElements.K);
            }
        }

        public string IntakeDoseCaTooltip
        {
            get
            {
                return GetActionIntakeDoseToolTip(FertiElements.Ca);
            }
        }

        public string DoseAfterIntakeCaTooltip
        {
            get
            {
                return GetDoseAfterIntakeToolTip(FertiElements.Ca);
            }
        }

        public string IntakeDoseMGTooltip
        {
            get
            {
                return GetActionIntakeDoseToolTip(FertiElements.MG);
            }
        }

        public string DoseAfterIntakeMGTooltip
        {
            get
            {
                return GetDoseAfterIntakeToolTip(FertiElements.MG);
            }
        }

        public string IntakeDoseSTooltip
        {
            get
            {
                return GetActionIntakeDoseToolTip(FertiElements.S);
            }
        }

        public string DoseAfterIntakeSTooltip
        {
            get
            {
                return GetDoseAfterIntakeToolTip(FertiElements.S);
            }
        }

        /// <summary>
        /// Refreshed when the supports change; shows the warning text when warnings are allowed and
        /// at least one support has no computable efficiency coefficient, and the plain description
        /// otherwise.
        /// </summary>
        [DependOn(nameof(ActionSupportProdFacts) + "[AnyItems]." + nameof(ActionSupportSupplyView.SupportId))]
        public string CoefficientToolTip
        {
            get
            {
                if (CanWarnAboutCoefficientCalc && ActionSupportProdFacts != null)
                {
                    foreach (ActionSupportSupplyView actionSupportSupplyView in ActionSupportProdFacts)
                    {
                        if (!actionSupportSupplyView.HasGoodCoefficient())
                        {
                            // Environment.NewLine is passed as a format argument to the resource
                            // text.
                            return ApplicationResources.Instance.GetString("Core.Action.InputActionForm.NoComputableEfficiencyCoefficient", Environment.NewLine);
                        }
                    }
                }
                return ApplicationResources.Instance.GetString("Core.Action.InputActionForm.EfficiencyCoefficient");
            }
        }

        /// <summary>
        /// True if any support has an intake before winter; no supports or an empty list gives
        /// false.
        /// </summary>
        public bool HasIntakeBeforeWinter
        {
            get
            {
                if (!EnumerableHelper.IsNotNullOrEmpty(ActionSupportProdFacts))
                {
                    return false;
                }
                return ActionSupportProdFacts.Any(a => a.HasIntakeBeforeWinter);
            }
        }

        /// <summary>
        /// Looked up on every read, so callers that use it several times in a row may do repeated
        /// lookups; returns null when no product is chosen or the id is unknown.
        /// </summary>
        public LookupSupply CurrentSupply
        {
            get
            {
                return LookupSupplyDataProviderDescription.GetEntity(ProdFactId);
            }
        }

        /// <summary>
        /// Delegated to the parent action view, which must be present when this is read.
        /// </summary>
        public string DoseAfterIntakeForegroundColor => GetActionView().DoseAfterIntakeForegroundColor;

        /// <summary>
        /// Mirrors CoefficientToolTip: the warning icon resource when warnings are allowed and any
        /// support has a bad coefficient, the information icon otherwise.
        /// </summary>
        [DependOn(nameof(ActionSupportProdFacts) + "[AnyItems]." + nameof(ActionSupportSupplyView.SupportId))]
        [DependOn(nameof(ActionSupportProdFacts) + "[AnyItems]." + nameof(ActionSupportSupplyView.IsCurrentActionAdvised))]
        [DependOn(nameof(ActionSupportProdFacts) + "[AnyItems]." + nameof(ActionSupportSupplyView.CoefficientIconeName))]
        public ImageSource CoefficientIconeName
        {
            get
            {
                if (CanWarnAboutCoefficientCalc && ActionSupportProdFacts != null)
                {
                    foreach (ActionSupportSupplyView actionSupportSupplyView in ActionSupportProdFacts)
                    {
                        if (!actionSupportSupplyView.HasGoodCoefficient())
                        {
                            return (ImageSource)Lanlavik.Progiciel.Windows.Application.Current.FindResource("IconeAvertissement");
                        }
                    }
                }
                return (ImageSource)Lanlavik.Progiciel.Windows.Application.Current.FindResource("IconeInformation");
            }
        }

        /// <summary>
        /// Warnings need the function right coded "241" not to be None, and either the module
        /// opened from the ferti-plot state or an action that is not advised.
        /// </summary>
        public bool CanWarnAboutCoefficientCalc
        {
	        get
	        {
		        return FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "241") == false &&
		               (Module.States.IsActive(CommonStates.OpenFromFertiPlot) || !GetActionView().IsAdvised);
	        }
        }

		#endregion

		#region  Queries

		/// <summary>
		/// Lookup providers cached per view; each is created on first use from Module and then
		/// reused for the life of the view.
		/// </summary>
		private LookupSupplyDataProvider _lookupSupplyDataProviderDescription;
		private LookupUnitDataProvider _lookupUnitDataProviderApplicationDescription;
		private LookupOperationDataProvider _lookupOperationDataProviderDescription;
		private LookupActionSupplyTargetDataProvider _lookupActionSupplyTargetDataProviderDescription;

		#region LookupSupplyDataProvider
		public LookupSupplyDataProvider LookupSupplyDataProviderDescription
        {
            get
			{
				if (_lookupSupplyDataProviderDescription == null)
				{
					// Module must be set and implement IObjectProvider before the first access,
					// because the cast and the instance lookup happen here.
					_lookupSupplyDataProviderDescription = ((IObjectProvider)Module).InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description);
				}
				return _lookupSupplyDataProviderDescription;
			}
        }
		#endregion
		#region LookupUnitDataProvider
		public LookupUnitDataProvider LookupUnitDataProviderApplicationDescription
        {
            get
			{
				if (_lookupUnitDataProviderApplicationDescription == null)
				{
					_lookupUnitDataProviderApplicationDescription = ((IObjectProvider)Module).InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
				}
				return _lookupUnitDataProviderApplicationDescription;
			}
        }
		#endregion

		#region LookupOperationDataProvider
		public LookupOperationDataProvider LookupOperationDataProviderDescription
        {
            get
			{
				if (_lookupOperationDataProviderDescription == null)
				{
					_lookupOperationDataProviderDescription = ((IObjectProvider)Module).InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description);
				}
				return _lookupOperationDataProviderDescription;
			}
        }
		#endregion

		#region LookupActionSupplyTargetDataProvider
		public LookupActionSupplyTargetDataProvider LookupActionSupplyTargetDataProviderDescription
        {
            get
			{
				if (_lookupActionSupplyTargetDataProviderDescription == null)
				{
					_lookupActionSupplyTargetDataProviderDescription = ((IObjectProvider)Module).InstanceFor<LookupActionSupplyTargetDataProvider>(LookupActionSupplyTargetDataProvider.Description);
				}
				return _lookupActionSupplyTargetDataProviderDescription;
			}
        }
		#endregion

		#endregion
		#region Command

        #region RowDetailVisibility

        /// <summary>
        /// Visibility of this row's detail panel; defaults to Collapsed.
        /// </summary>
        public static readonly ViewValueProperty<ActionSupplyView, Visibility> RowDetailVisibilityProperty =
            new ViewValueProperty<ActionSupplyView, Visibility>(nameof(RowDetailVisibility), Visibility.Collapsed);

        public Visibility RowDetailVisibility
        {
            get { return GetValue(RowDetailVisibilityProperty); }
            set { SetValue(RowDetailVisibilityProperty, value); }
        }

		#endregion

		#region HasCaution

		/// <summary>
		/// Depends on the support count as well as on each support's flag, so adding or removing a
		/// support refreshes the value.
		/// </summary>
		[DependOn(nameof(ActionSupportProdFacts) + ".Count")]
		[DependOn(nameof(ActionSupportProdFacts) + "[AnyItems]." + nameof(ActionSupportSupplyView.HasCaution))]
		public bool HasCaution
		{
			get
			{
				var actionSupports = ActionSupportProdFacts;
				if (actionSupports == null)
				{
					return false;
				}
				// True when any support carries a caution flag; no supports gives false.
				return actionSupports.Any(item => item.HasCaution);
			}
		}

		#endregion



		#region SynthesisIconeName

		/// <summary>
		/// Support par l'icône du carnet dans la synthèse. Vide ou plein.
		/// </summary>
		[DependOn(nameof(HasCaution))]
		public ImageSource SynthesisIconeName
		{
			get
			{
				if (HasCaution)
				{
					return (ImageSource)Lanlavik.Progiciel.Windows.Application.Current.FindResource("IconeFlatCarnetPlein");
				}
				else
				{
					return (ImageSource)Lanlavik.Progiciel.Windows.Application.Current.FindResource("IconeFlatCarnetVide");
				}
			}
		}

		[DependOn(nameof(CurrentSupply) + "." + nameof(LookupSupply.SupplyCategory))]
		public RightType SynthesisIconeRightType
		{
			get
			{
				// Starts as Forbidden and stays so when there is no product or its category is not
				// one of the four handled below.
				RightType rightType = RightType.Forbidden;

				var currentSupply = CurrentSupply;
				if (currentSupply == null)
				{
					return rightType;
				}

				// True when the supply has no FarmGroupId; it selects which of the two function
				// codes applies to each category.
				var areParcelGroupsDefined = currentSupply.FarmGroupId.HasValue == false;
				var functionDictionnaryByCategory =
					new Dictionary<SupplyCategories, string>(3)
					{
						{ SupplyCategories.Seed, areParcelGroupsDefined ? "45" : "43" },
						{ SupplyCategories.Effluent, areParcelGroupsDefined ? "42" : "41" },
						{ SupplyCategories.Other, areParcelGroupsDefined ? "111" : "112" }
					};

				switch (currentSupply.SupplyCategory)
				{
					// Phyto needs its function to exist and not be Forbidden; an unknown function
					// keeps the icon Forbidden.
					case SupplyCategories.Phyto:
						var phytoFunction = FunctionManager.Instance.GetFunction("44");
						if (phytoFunction != null && phytoFunction.RightType != RightType.Forbidden)
						{
							rightType = RightType.FullAccess;
						}
						break;

					// For seed, effluent and other categories the icon is enabled when the
					// function is missing or not Forbidden, so an unknown code grants access here,
					// unlike the phyto case.
					case SupplyCategories.Seed:
					case SupplyCategories.Effluent:
					case SupplyCategories.Other:
						string function = functionDictionnaryByCategory[currentSupply.SupplyCategory];
						var function2 = FunctionManager.Instance.GetFunction(function);
						if (function2 == null || function2.RightType != RightType.Forbidden)
						{
							rightType = RightType.FullAccess;
						}
						break;
				}

				return rightType;
			}
		}

		#endregion

		#region IsToolTipEnabled

		[DependOn(nameof(ProdFactId))]
		public bool IsToolTipEnabled
		{
			get
			{
				return ProdFactId != Guid.Empty;
			}
		}

		#endregion

		#region FertiElement

		/// <summary>
		/// Default None; used as a trigger rather than a stored value, since its Changing handler
		/// always cancels the change.
		/// </summary>
		public static readonly ViewValueProperty<ActionSupplyView, FertiElements> FertiElementProperty =
			new ViewValueProperty<ActionSupplyView, FertiElements>(nameof(FertiElement), FertiElements.None);

		public FertiElements FertiElement
		{
			get { return GetValue(FertiElementProperty); }
			set { SetValue(FertiElementProperty, value); }
		}

		/// <summary>
		/// Setting FertiElement on this view runs the ferti computation on the parent ActionView
		/// and then adjusts each support's intake dose for the proposed element; the value itself
		/// is never stored.
		/// </summary>
		private void FertiElementProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<ActionSupply, ActionSupplyView, FertiElements> e)
		{
			if (!ReferenceEquals(e.EntityView, this))
				return;

			(e.EntityView.ParentView as ActionView).UpdateFertiCompute();
			SellOffActionIntakeDose(e.ProposedValue);
			// Cancelling keeps FertiElement at its current value, so the same element can be sent
			// again and will run again.
			e.CancelValue = true;
		}

		/// <summary>
		/// For the chosen element, each support whose intake dose and dose after intake both have
		/// values gets intake + dose after intake, never below 0: intake 40 and after-intake -15
		/// give 25, after-intake -60 gives 0.
		/// </summary>
		private void SellOffActionIntakeDose(FertiElements fertiElement)
		{
			BeginEdit();
			// Assumes supports exist; supports where either value is null are left unchanged, and
			// None matches no case.
			foreach (ActionSupportSupplyView actionSupportSupplyView in ActionSupportProdFacts)
			{
				switch (fertiElement)
				{
					case FertiElements.N:
						if (actionSupportSupplyView.ActionIntakeDoseN.HasValue && actionSupportSupplyView.DoseAfterIntakeN.HasValue)
						{
							actionSupportSupplyView.ActionIntakeDoseN = Math.Max(0m, actionSupportSupplyView.ActionIntakeDoseN.Value + actionSupportSupplyView.DoseAfterIntakeN.Value);
						}
						break;

					case FertiElements.P:
						if (actionSupportSupplyView.ActionIntakeDoseP.HasValue && actionSupportSupplyView.DoseAfterIntakeP.HasValue)
						{
							actionSupportSupplyView.ActionIntakeDoseP = Math.Max(0m, actionSupportSupplyView.ActionIntakeDoseP.Value + actionSupportSupplyView.DoseAfterIntakeP.Value);
						}
						break;

					case FertiElements.K:
						if (actionSupportSupplyView.ActionIntakeDoseK.HasValue && actionSupportSupplyView.DoseAfterIntakeK.HasValue)
						{
							actionSupportSupplyView.ActionIntakeDoseK = Math.Max(0m, actionSupportSupplyView.ActionIntakeDoseK.Value + actionSupportSupplyView.DoseAfterIntakeK.Value);
						}
						break;

					case FertiElements.MG:
						if (actionSupportSupplyView.ActionIntakeDoseMG.HasValue && actionSupportSupplyView.DoseAfterIntakeMG.HasValue)
						{
							actionSupportSupplyView.ActionIntakeDoseMG = Math.Max(0m, actionSupportSupplyView.ActionIntakeDoseMG.Value + actionSupportSupplyView.DoseAfterIntakeMG.Value);
						}
						break;

					case FertiElements.S:
						if (actionSupportSupplyView.ActionIntakeDoseS.HasValue && actionSupportSupplyView.DoseAfterIntakeS.HasValue)
						{
							actionSupportSupplyView.ActionIntakeDoseS = Math.Max(0m, actionSupportSupplyView.ActionIntakeDoseS.Value + actionSupportSupplyView.DoseAfterIntakeS.Value);
						}
						break;

					case FertiElements.Ca:
						if (actionSupportSupplyView.ActionIntakeDoseCa.HasValue && actionSupportSupplyView.DoseAfterIntakeCa.HasValue)
						{
							actionSupportSupplyView.ActionIntakeDoseCa = Math.Max(0m, actionSupportSupplyView.ActionIntakeDoseCa.Value + actionSupportSupplyView.DoseAfterIntakeCa.Value);
						}
						break;
				}
			}
		}

        #endregion

        #region RemainingStock

        /// <summary>
        /// Builds a stock label for the current product through the module's shared stock helper,
        /// showing the wait cursor while it runs.
        /// </summary>
        public string RemainingStock
        {
            get
            {
                var actionView = GetActionView();
                InputActionModule module = actionView.Module as InputActionModule;
                try
                {
                    Hourglass.StartWait();
                    if (module != null)
                    {
                        // The helper belongs to the module and is reconfigured on every read:
                        // action view, supply id and a fresh BusinessResult are set before farm
                        // ids are initialised, in that order.
                        var stockHelper = module.ActionStockUIHelper;
                        stockHelper.ActionView = actionView;
                        stockHelper.SupplyId = this.ProdFactId;
                        stockHelper.BusinessResult = new BusinessResult();
                        stockHelper.InitializeFarmIds();

                        return stockHelper.GetStockLabel();
                    }
                }
                catch (Exception ex)
                {
                    Trace.Write("RemainingStock : " + ex, TraceLevel.Error);
                }
                finally
                {
                    // Stops the wait cursor in finally, including on the early return from inside
                    // try.
                    Hourglass.StopWait();
                }
                return null;
            }
        }

        #endregion

        #endregion



		#region Global persistence



		/// <summary>
		/// BackupAndRestore lets the value be restored when editing is cancelled; out-of-range
		/// values are stored here so the Changing handler can report them.
		/// </summary>
		public static readonly ViewValueProperty<ActionSupply, ActionSupplyView, decimal?> GlobalPersistenceProperty =
			new ViewValueProperty<ActionSupply, ActionSupplyView, decimal?>(nameof(GlobalPersistence), ViewPropertyOptions.BackupAndRestore);

        /// <summary>
        /// Cached global persistence, and a flag that is true while the setter writes the value to
        /// the supports.
        /// </summary>
        private decimal? _globalPersistence;
		private bool _isGlobalPersistenceUpdating;

        /// <summary>
        /// Recomputed when any support's persistence or support id changes.
        /// </summary>
        [DependOn(nameof(ActionSupportProdFacts) + "[AnyItems]." + nameof(ActionSupportSupplyView.Persistence))]
        [DependOn(nameof(ActionSupportProdFacts) + "[AnyItems]." + nameof(ActionSupportSupplyView.SupportId))]
        public decimal? GlobalPersistence
        {
            get
            {
                // While the setter is pushing values down, the cached value is returned so the
                // support changes it makes do not trigger a recomputation mid-loop.
                if (_isGlobalPersistenceUpdating)
                {
                    return _globalPersistence;
                }
                if (ActionSupportProdFacts == null)
                {
                    return null;
                }
                // Otherwise the value is always recalculated from the supports and cached.
                _globalPersistence = ComputeGlobalPersistence();
                return _globalPersistence;
            }
            set
            {
                // Earlier range violations are cleared first, so a valid value entered after an
                // invalid one removes the error.
                GlobalPersistenceProperty.ClearViolations(this);
                if (_isGlobalPersistenceUpdating)
                {
                    // Update on-going
                    return;
                }
                if (value != null)
                {
                    // A value below 4 or above 10 is stored through SetValue (running the 4 to 10
                    // range check in GlobalPersistenceProperty_Changing) and is not sent to the
                    // supports. Null skips this check and clears the supports below.
                    if (value.Value < 4m || value.Value > 10m)
                    {
                        SetValue(GlobalPersistenceProperty, value);
                        return;
                    }
                }
                _isGlobalPersistenceUpdating = true;

                _globalPersistence = value;
                if (ActionSupportProdFacts != null)
                {
                    foreach (ActionSupportSupplyView actionSupportSupplyView in ActionSupportProdFacts)
                    {
                        if (!actionSupportSupplyView.IsEditing)
                        {
                            actionSupportSupplyView.BeginEdit();
                        }
                        // Each editable support gets the value truncated to an int (7.9 becomes
                        // 7); a support whose persistence cell is not FullAccess, or a null value,
                        // gets null.
                        actionSupportSupplyView.Persistence = actionSupportSupplyView.PersistenceCellOverrideRightType == RightType.FullAccess && _globalPersistence != null ? (int)_globalPersistence : (int?)null;
                    }
                }
                _isGlobalPersistenceUpdating = false;
            }
        }

        /// <summary>
        /// Surface-weighted persistence computed by ActionRule from the editable supports and the
        /// worked surface of each plot of the action; null without an action view or its plots.
        /// </summary>
        private decimal? ComputeGlobalPersistence()
        {
            ActionView actionView = GetActionView();
            if (actionView == null || actionView.ActionPlots == null)
            {
                return null;
            }

            // Supports are paired with plots by SupportId; non-editable supports are excluded and
            // a missing persistence counts as 0.
            return ActionRule.ComputeGlobalPersistence(ActionSupportProdFacts.Where(item => item.PersistenceCellOverrideRightType == RightType.FullAccess).Select(item => Tuple.Create(item.SupportId, item.PersistenceCellOverrideRightType == RightType.FullAccess ? item.Persistence.GetValueOrDefault() : 0)), 
                actionView.ActionPlots.Select(item => Tuple.Create(item.SupportId, item.WorkedSurface.GetValueOrDefault())));
        }

        /// <summary>
        /// Bold when the editable supports hold more than one distinct persistence: 5, 5 and 7 give
        /// two distinct values and therefore bold, flagging that the global value is a blend.
        /// </summary>
        [DependOn(nameof(ActionSupportProdFacts) + "[AnyItems]." + nameof(ActionSupportSupplyView.Persistence))]
		public FontWeight PersistenceFontWeight
		{
			get
			{
				if (ActionSupportProdFacts != null)
				{
					if (ActionSupportProdFacts.Where(item => item.PersistenceCellOverrideRightType == RightType.FullAccess).Select(item => item.Persistence).Distinct().Count() > 1)
					{
						return FontWeights.Bold;
					}
				}
				return FontWeights.Normal;
			}
		}

		/// <summary>
		/// Adds a range violation to the business result when a non-null proposed value lies
		/// outside 4 to 10, reported under the support's Persistence property name.
		/// </summary>
		private void GlobalPersistenceProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<ActionSupply, ActionSupplyView, decimal?> e)
		{
			if (e.ProposedValue != null)
			{
				ConsistencyRule.CheckNumberRange(e.ProposedValue.Value, 4m, 10m,
				e.EntityView, nameof(ActionSupportSupplyView.Persistence), e.BusinessResult);
			}
		}

		#endregion



		#region ActionSupplyView.EntityProperties



        /// <summary>
        /// Descriptors for values stored on the ActionSupply entity, each bound by name to the
        /// matching property below.
        /// </summary>
        public static readonly EntityValueProperty<ActionSupply, ActionSupplyView, string> CommentProperty =
            new EntityValueProperty<ActionSupply, ActionSupplyView, string>(nameof(Comment));

        public static readonly EntityValueProperty<ActionSupply, ActionSupplyView, decimal?> PmgProperty =
            new EntityValueProperty<ActionSupply, ActionSupplyView, decimal?>(nameof(Pmg));

        public static readonly EntityValueProperty<ActionSupply, ActionSupplyView, Guid?> TargetIdProperty =
            new EntityValueProperty<ActionSupply, ActionSupplyView, Guid?>(nameof(TargetId));

        public static readonly EntityValueProperty<ActionSupply, ActionSupplyView, Guid?> TreatmentKindIdProperty =
            new EntityValueProperty<ActionSupply, ActionSupplyView, Guid?>(nameof(TreatmentKindId));

        public static readonly EntityValueProperty<ActionSupply, ActionSupplyView, EntityKey> ActionSupplyTargetIdProperty =
            new EntityValueProperty<ActionSupply, ActionSupplyView, EntityKey>(nameof(ActionSupplyTargetId));

        public static readonly EntityListPrimitiveProperty<ActionSupply, ActionSupplyView, Guid> ActionSupplyBatchNumberIdsProperty =
            new EntityListPrimitiveProperty<ActionSupply, ActionSupplyView, Guid>(nameof(ActionSupplyBatchNumberIds));

        public static readonly EntityValueProperty<ActionSupply, ActionSupplyView, short?> FertilizerApplicationMethodIdProperty =
            new EntityValueProperty<ActionSupply, ActionSupplyView, short?>(nameof(FertilizerApplicationMethodId));

        public static readonly EntityValueProperty<ActionSupply, ActionSupplyView, string> R10WasteProperty =
            new EntityValueProperty<ActionSupply, ActionSupplyView, string>(nameof(R10Waste));

        public static readonly EntityValueProperty<ActionSupply, ActionSupplyView, bool?> SludgeApplicationProperty =
            new EntityValueProperty<ActionSupply, ActionSupplyView, bool?>(nameof(SludgeApplication));

        public static readonly EntityValueProperty<ActionSupply, ActionSupplyView, Guid?> ProducerIdProperty =
            new EntityValueProperty<ActionSupply, ActionSupplyView, Guid?>(nameof(ProducerId));

        public static readonly EntityValueProperty<ActionSupply, ActionSupplyView, short?> TreatmentOriginIdProperty =
            new EntityValueProperty<ActionSupply, ActionSupplyView, short?>(nameof(TreatmentOriginId));

        public static readonly EntityValueProperty<ActionSupply, ActionSupplyView, short?> EffluentTreatmentIdProperty =
            new EntityValueProperty<ActionSupply, ActionSupplyView, short?>(nameof(EffluentTreatmentId));

        public static readonly EntityValueProperty<ActionSupply, ActionSupplyView, DateTime?> TreatmentDateProperty =
            new EntityValueProperty<ActionSupply, ActionSupplyView, DateTime?>(nameof(TreatmentDate));

        public static readonly EntityValueProperty<ActionSupply, ActionSupplyView, int?> DelayAfterApplicationProperty =
            new EntityValueProperty<ActionSupply, ActionSupplyView, int?>(nameof(DelayAfterApplication));

        public string Comment
        {
            get { return GetValue(CommentProperty); }
            set { SetValue(CommentProperty, value); }
        }

        public decimal? Pmg
        {
            get { return GetValue(PmgProperty); }
            set { SetValue(PmgProperty, value); }
        }

        public Guid? TargetId
        {
            get { return GetValue(TargetIdProperty); }
            set { SetValue(TargetIdProperty, value); }
        }

        public Guid? TreatmentKindId
        {
            get { return GetValue(TreatmentKindIdProperty); }
            set { SetValue(TreatmentKindIdProperty, value); }
        }

        public EntityKey ActionSupplyTargetId
        {
            get { return GetValue(ActionSupplyTargetIdProperty); }
            set { SetValue(ActionSupplyTargetIdProperty, value); }
        }

        public IList<Guid> ActionSupplyBatchNumberIds
        {
            get { return GetValue(ActionSupplyBatchNumberIdsProperty); }
            set { SetValue(ActionSupplyBatchNumberIdsProperty, value); }
        }

        public short? FertilizerApplicationMethodId
        {
            get { return GetValue(FertilizerApplicationMethodIdProperty); }
            set { SetValue(FertilizerApplicationMethodIdProperty, value); }
        }

        public string R10Waste
        {
            get { return GetValue(R10WasteProperty); }
            set { SetValue(R10WasteProperty, value); }
        }

        public bool? SludgeApplication
        {
            get { return GetValue(SludgeApplicationProperty); }
            set { SetValue(SludgeApplicationProperty, value); }
        }

        public Guid? ProducerId
        {
            get { return GetValue(ProducerIdProperty); }
            set { SetValue(ProducerIdProperty, value); }
        }

        public short? TreatmentOriginId
        {
            get { return GetValue(TreatmentOriginIdProperty); }
            set { SetValue(TreatmentOriginIdProperty, value); }
        }

        public short? EffluentTreatmentId
        {
            get { return GetValue(EffluentTreatmentIdProperty); }
            set { SetValue(EffluentTreatmentIdProperty, value); }
        }

        public DateTime? TreatmentDate
        {
            get { return GetValue(TreatmentDateProperty); }
            set { SetValue(TreatmentDateProperty, value); }
        }

        public int? DelayAfterApplication
        {
            get { return GetValue(DelayAfterApplicationProperty); }
            set { SetValue(DelayAfterApplicationProperty, value); }
        }

        #endregion

        /// <summary>
        /// Sets shared limits once for all instances: the listed quantities, ratios, doses, Pmg and
        /// the support sowing density cannot go below 0, and the comment is capped at 500
        /// characters.
        /// </summary>
        static ActionSupplyView()
        {
            PmgProperty.MinValue = 0;
            TotalActionQuantityProperty.MinValue = 0;
			TotalActionRatioProperty.MinValue = 0;
            ActionSupportSupplyView.SowingDensityProperty.MinValue = 0;
			ActionIntakeDoseKProperty.MinValue = 0;
			ActionIntakeDoseNProperty.MinValue = 0;
			ActionIntakeDosePProperty.MinValue = 0;
			CommentProperty.MaxLength = 500;
            // Formatting for the total post-treatment dose and the delay after application is
            // applied on the static descriptors, so it holds for every instance.
            TotalPostTreatmentDoseProperty.ApplyDecimalFormat(7, 2, 5);
            DelayAfterApplicationProperty.ApplyIntegerFormat(3);
		}

        /// <summary>
        /// When this line collapses or expands, any support row still in edit mode is committed
        /// with EndEdit so pending child edits are not left open.
        /// </summary>
        private void IsCollapsedProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionSupply, ActionSupplyView, bool> e)
        {
            if (ReferenceEquals(e.EntityView, this) && ActionSupportProdFacts != null)
            {
                foreach (ActionSupportSupplyView item in ActionSupportProdFacts)
                {
                    if (item.IsEditing)
                        item.EndEdit();
                }
            }
        }

        /// <summary>
        /// Changing the product resets everything tied to the previous one: initial quantity, batch
        /// numbers, delay after application, support units and the organic and treatment fields.
        /// </summary>
        private void ProdFactIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionSupply, ActionSupplyView, Guid> e)
        {
            if (!ReferenceEquals(e.EntityView, this))
                return;

            Guid baseIdUnit = Guid.Empty;

            // Reset to 0 so AvailableEffluentStock starts from the new product's stock alone.
            InitialSupplyQuantity = 0m;

            if (ActionSupplyBatchNumberIds != null && ActionSupplyBatchNumberIds.Count > 0)
            {
                ActionSupplyBatchNumberIds.Clear();
            }

            // A new product gets its default delay from the rule; clearing the product clears the
            // delay.
            if (e.CurrentValue != Guid.Empty)
            {
                ActionPostTreatmentUIRule.InitializeDelayAfterApplication(this);
            }
            else
            {
                DelayAfterApplication = null;
            }


            if (ActionSupportProdFacts != null)
                foreach (ActionSupportSupplyView item in ActionSupportProdFacts)
                {
                    // Each support is put into edit mode and its unit reset to Guid.Empty so a
                    // unit from the previous product is not kept.
                    item.BeginEdit();
                    item.UnitId = baseIdUnit;
                }

            FertilizerApplicationMethodId = null;
            R10Waste = null;
            // SludgeApplication is reset to false and ProducerId to Guid.Empty, while the other
            // fields below go to null.
            SludgeApplication = false;
            ProducerId = Guid.Empty;
            TreatmentOriginId = null;
            TreatmentDate = null;
            EffluentTreatmentId = null;
        }

        /// <summary>
        /// Pushes an edited supply-level intake dose down to the supports for the matching element;
        /// changes triggered by code are ignored, so only other triggers (such as user edits)
        /// propagate.
        /// </summary>
        private void ActionIntakeDoseProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionSupply, ActionSupplyView, decimal?> e)
        {
            if (e.PropertyChangeTrigger == PropertyChangeTrigger.Code)
            {
                return;
            }

            FertiElements fertiElement = FertiElements.None;
            // Descriptors are compared by reference to tell which of the six dose properties
            // raised the event; an unknown one leaves None and nothing is pushed.
            if (ReferenceEquals(e.Property, ActionIntakeDoseNProperty))
            {
                fertiElement = FertiElements.N;
            }
            else if (ReferenceEquals(e.Property, ActionIntakeDosePProperty))
            {
                fertiElement = FertiElements.P;
            }
            else if (ReferenceEquals(e.Property, ActionIntakeDoseKProperty))
            {
                fertiElement = FertiElements.K;
            }
            else if (ReferenceEquals(e.Property, ActionIntakeDoseCaProperty))
            {
                fertiElement = FertiElements.Ca;
            }
            else if (ReferenceEquals(e.Property, ActionIntakeDoseMGProperty))
            {
                fertiElement = FertiElements.MG;
            }
            else if (ReferenceEquals(e.Property, ActionIntakeDoseSProperty))
            {
                fertiElement = FertiElements.S;
            }

            if (fertiElement != FertiElements.None)
            {
                e.EntityView.UpdateActionSupportSupplyIntakeDose(fertiElement);
            }
        }

        /// <summary>
        /// Maps an element to the matching supply-level dose; None or any unmapped value returns
        /// null.
        /// </summary>
        public decimal? GetActionIntakeDose(FertiElements fertiElement)
        {
            decimal? result = null;
            switch (@fertiElement)
            {
                case FertiElements.N:
                    result = ActionIntakeDoseN;
                    break;

                case FertiElements.P:
                    result = ActionIntakeDoseP;
                    break;

                case FertiElements.K:
                    result = ActionIntakeDoseK;
                    break;

                case FertiElements.Ca:
                    result = ActionIntakeDoseCa;
                    break;

                case FertiElements.MG:
                    result = ActionIntakeDoseMG;
                    break;

                case FertiElements.S:
                    result = ActionIntakeDoseS;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Writes the supply-level dose for an element; None or an unmapped value is ignored.
        /// </summary>
        public void SetActionIntakeDose(FertiElements fertiElement, decimal? value)
        {
            switch (@fertiElement)
            {
                case FertiElements.N:
                    ActionIntakeDoseN = value;
                    break;

                case FertiElements.P:
                    ActionIntakeDoseP = value;
                    break;

                case FertiElements.K:
                    ActionIntakeDoseK = value;
                    break;

                case FertiElements.Ca:
                    ActionIntakeDoseCa = value;
                    break;

                case FertiElements.MG:
                    ActionIntakeDoseMG = value;
                    break;

                case FertiElements.S:
                    ActionIntakeDoseS = value;
                    break;
            }
        }

        /// <summary>
		/// Renvoi la dose après apport uniquement si les doses sont identiques
		/// sinon renvoi un texte pour signaler la discordance des doses
		/// </summary>
		public string GetDoseAfterIntake(FertiElements fertiElement)
        {
            // Returns null for non-effluent products, an empty string when there are no supports
            // or every support's value is null, the rounded common value when all supports agree,
            // and the resource text for differing doses otherwise.
            string result = string.Empty;
            var supplyData = CurrentSupply;
            if (supplyData == null || supplyData.SupplyCategory != SupplyCategories.Effluent)
            {
                return null;
            }

            if (ActionSupportProdFacts != null && ActionSupportProdFacts.Any())
            {
                // The first support is the reference; each support is compared with it, including
                // itself.
                decimal? firstDoseAfterIntake = ActionSupportProdFacts[0].GetDoseAfterIntake(fertiElement);
                bool hasDifferentDose = false;
                foreach (ActionSupportSupplyView actionSupportSupplyView in ActionSupportProdFacts)
                {
                    decimal? doseAfterIntake = actionSupportSupplyView.GetDoseAfterIntake(fertiElement);
                    // A null on one side and a value on the other counts as different.
                    if ((firstDoseAfterIntake == null && doseAfterIntake != null)
                        || (firstDoseAfterIntake != null && doseAfterIntake == null))
                    {
                        hasDifferentDose = true;
                    }
                    else if (firstDoseAfterIntake != null && doseAfterIntake != null &&
                        Math.Round(RoundKind.Half, firstDoseAfterIntake.Value, 0) != Math.Round(RoundKind.Half, doseAfterIntake.Value, 0))
                    {
                        hasDifferentDose = true;
                    }
                }
                if (!hasDifferentDose)
                {
                    firstDoseAfterIntake = ActionSupportProdFacts.First().GetDoseAfterIntake(fertiElement);
                    if (firstDoseAfterIntake != null)
                    {
                        // Formatted as a whole number with the invariant culture: 11.6 shown as
                        // "12".
                        result = Convert.ToInt64(Math.Round(RoundKind.Half, firstDoseAfterIntake.Value, 0)).ToString(CultureInfo.InvariantCulture);
                    }
                }
                else
                {
                    result = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.DoseAfterIntakeDifferent");
                }
            }
            return result;
        }

		/// <summary>
		/// Renvoi le texte à afficher dans le ToolTip de la cellule dose d'apport
		/// </summary>
		public string GetActionIntakeDoseToolTip(FertiElements fertiElement)
        {
            // Builds one line per support with its label and dose calculation text, left-aligned
            // into columns; returns empty when there is nothing to explain.
            string result = String.Empty;

            bool hasIntakeDose = GetActionIntakeDose(fertiElement) != null;
            if (!hasIntakeDose)
            {
                // With no supply-level dose, the tooltip is still shown when a ferti computation
                // is pending or some support has a non-empty calculation label.
                bool fertiComputeNeeded = GetFertiComputeNeeded();

                if (!fertiComputeNeeded)
                {
                    if (ActionSupportProdFacts == null || !ActionSupportProdFacts.Any(item => !String.IsNullOrEmpty(item.GetActionIntakeDoseCalcLabel(fertiElement))))
                    {
                        return String.Empty;
                    }
                }
            }

            if (ActionSupportProdFacts != null && ActionSupportProdFacts.Any())
            {
                // Picks the longest support label; the first column width is its length plus 5, so
                // a longest label of 7 characters gives a width of 12.
                var maxZoneLength = ActionSupportProdFacts.Select(item => item.SupportLabel).OrderBy(supportLabel => supportLabel.Length).LastOrDefault();
                int padded = (String.IsNullOrEmpty(maxZoneLength)) ? 0 : maxZoneLength.Length;
                padded += 5;

                foreach (ActionSupportSupplyView actionSupportSupplyView in ActionSupportProdFacts)
                {
                    string label = actionSupportSupplyView.GetActionIntakeDoseCalcLabel(fertiElement);
                    // Format "{0,-12} {1,-80}" pads the label to the column width and the
                    // calculation text to 80 characters.
                    result += string.Format(CultureInfo.CurrentCulture, "{0,-" + padded.ToString() + "} {1,-80}", actionSupportSupplyView.SupportLabel, label);// on applique un espace de 5 entre les deux label pour avoir + d'espace.
                    // The last support is found by reference so no trailing newline follows the
                    // final line.
                    if (ActionSupportProdFacts.Last() != actionSupportSupplyView)
                    {
                        result += "\n";
                    }
                }
            }
            return result;
		}

		/// <summary>
		/// Renvoi le texte à afficher dans le ToolTip de la cellule dose d'apport-après-apport
		/// </summary>
		public string GetDoseAfterIntakeToolTip(FertiElements fertiElement)
        {
			// Same column layout as the intake dose tooltip but with the dose-after-intake label
			// padded to 30; non-effluent products give an empty string.
			string result = string.Empty;

			var supplyData = CurrentSupply;
            if (supplyData == null || supplyData.SupplyCategory != SupplyCategories.Effluent)
			{
				return string.Empty;
			}

			if (ActionSupportProdFacts != null && ActionSupportProdFacts.Any())
			{
				var maxZoneLength = ActionSupportProdFacts.Select(item => item.SupportLabel).OrderBy(supportLabel => supportLabel.Length).LastOrDefault();
				int padded = (String.IsNullOrEmpty(maxZoneLength)) ? 0 : maxZoneLength.Length;
				padded += 5;

				foreach (ActionSupportSupplyView actionSupportSupplyView in ActionSupportProdFacts)
				{
					result += string.Format("{0,-" + padded.ToString() + "} {1,-30}", actionSupportSupplyView.SupportLabel, actionSupportSupplyView.GetDoseAfterIntakeLabel(fertiElement));// on applique un espace de 5 entre les deux label pour avoir + d'espace.
					if (ActionSupportProdFacts.Last() != actionSupportSupplyView)
					{
						result += "\n";
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Mise en forme des cellules des doses d'apports
		/// </summary>
		public RightType GetActionIntakeDoseCellRightType(FertiElements fertiElement)
        {
            // The supply-level dose cell is Read when the module, supports or product is missing,
            // or when the product is not an effluent.
            var selectedSupply = LookupSupplyDataProviderDescription.GetEntity(ProdFactId);
            if (Module == null || ActionSupportProdFacts == null || GuidHelper.IsNullOrEmpty(ProdFactId) || selectedSupply == null)
            {
                return RightType.Read;
            }
            if (selectedSupply.SupplyCategory != SupplyCategories.Effluent)
            {
                return RightType.Read;
            }
            // Read when every support's cell for this element is Read; a single editable support
            // makes the total editable, and an empty support list gives Read because 0 equals 0.
            if (ActionSupportProdFacts.Count(item => item.GetActionIntakeDoseCellRightType(fertiElement) == RightType.Read) == ActionSupportProdFacts.Count)
            {
                return RightType.Read;
            }
            return RightType.FullAccess;
        }

		/// <summary>
		/// Rafraîchit les dose-après-apport dans chacun des supports et pour chaque élément fertilisant
		/// </summary>
		public void RefreshDoseAfterIntake()
        {
            // Makes each support raise change notifications for every fertilising element, with
            // the second argument true only for the last element of the list.
            if (ActionSupportProdFacts == null)
            {
                return;
            }
            IEnumerable<FertiElements> elements = FertilizingHelper.GetAllFertiElements();
            FertiElements lastElement = elements.Last();
            foreach (ActionSupportSupplyView actionSupportSupplyView in ActionSupportProdFacts)
            {
                foreach (FertiElements element in elements)
                {
                    actionSupportSupplyView.ActionIntakeDoseRaisePropertyChanged(element, element == lastElement);
                }
            }
        }

		/// <summary>
		/// Copies the supply-level dose to every support that accepts an intake dose for this
		/// element and product, including a null dose.
		/// </summary>
		private void UpdateActionSupportSupplyIntakeDose(FertiElements fertiElement)
        {
            // Skipped entirely while any support is in a ferti update, so supports are not
            // overwritten during their own recomputation.
            if (ActionSupportProdFacts == null || ActionSupportProdFacts.Any(item => item.FertiIsUpdating))
            {
                return;
            }
            decimal? actionIntakeDoseToUpdate = GetActionIntakeDose(fertiElement);
            foreach (ActionSupportSupplyView actionSupportSupplyView in ActionSupportProdFacts)
            {
                if (actionSupportSupplyView.IsActionIntakeDosePossible(fertiElement, actionSupportSupplyView.CurrentSupply))
                {
                    actionSupportSupplyView.BeginEdit();
                    actionSupportSupplyView.SetActionIntakeDose(fertiElement, actionIntakeDoseToUpdate);
                }
            }
        }

        #region ApprovedRatio

        /// <summary>
        /// View-only approved ratio, recomputed from the target lookup on initialization and when
        /// the target changes.
        /// </summary>
        public static readonly ViewValueProperty<ActionSupply, ActionSupplyView, decimal?> ApprovedRatioProperty =
            new ViewValueProperty<ActionSupply, ActionSupplyView, decimal?>(nameof(ApprovedRatio));

        public decimal? ApprovedRatio
        {
            get { return GetValue(ApprovedRatioProperty); }
            set { SetValue(ApprovedRatioProperty, value); }
        }

        #endregion

        #region ActionRatioAndApprovedRatio

        /// <summary>
        /// Calcul le ratio total de traitement pour liaison à la cellule
        /// </summary>
		public decimal? GetTotalActionRatio(ActionSupplyView actionSupplyView)
        {
            decimal totalActionRatio = 0;
            LookupActionSupplyTarget lookupActionSupplyTarget = null;
            if (actionSupplyView.ActionSupplyTargetId != null)
            {
                lookupActionSupplyTarget = LookupActionSupplyTargetDataProviderDescription.GetEntity(actionSupplyView.ActionSupplyTargetId);
            }

            if (lookupActionSupplyTarget == null)
            {
                return totalActionRatio;
            }
            LookupUnit denominatorUnitData = null;
            if (lookupActionSupplyTarget.DenominatorUnitId != null)
            {
                denominatorUnitData = LookupUnitDataProviderApplicationDescription.GetEntity(lookupActionSupplyTarget.DenominatorUnitId.Value);
            }

            // Per-litre branch: the dose per unit of liquid is scaled by the drench volume per
            // hectare of the action.
            if (denominatorUnitData != null && denominatorUnitData.UnitKinds == UnitKinds.UnitPerL)
            {
                var action = actionSupplyView.GetActionView();
                if (action?.ActionDescription == null)
                {
                    return totalActionRatio;
                }
                // A missing or zero drench volume returns null, which
                // ActionSupplyTargetIdProperty_Changed reports as a required drench volume.
                if ((action.ActionDescription.DrenchVolumeByHa ?? 0) == 0)
                {
                    return null;
                }
                var drenchVolumeUnitData = LookupUnitDataProviderApplicationDescription.GetEntity(SettingsManager.GetSettings<UnitSettings>().SprayVolumeUnitId);
                if (drenchVolumeUnitData == null)
                {
                    return totalActionRatio;
                }

                decimal unitRatio = 0;

                if (lookupActionSupplyTarget.ApprovedDosis != null)
                {
                    // Approved dose divided by the denominator unit conversion; a missing approved
                    // dose leaves 0, so the ratio becomes 0.
                    unitRatio = lookupActionSupplyTarget.ApprovedDosis.Value / denominatorUnitData.Conversion;
                }

                decimal drenchVolumeByHaInUserUnit = (action.ActionDescription.DrenchVolumeByHa ?? 0) * drenchVolumeUnitData.Conversion;
                // Approved dose 2, denominator conversion 100, drench volume 300 and spray volume
                // unit conversion 1 give 2 / 100 * 300 * 1 = 6.
                totalActionRatio = unitRatio * drenchVolumeByHaInUserUnit;
            }
            else
            {
                // Surface branch: a null or zero approved dose returns 0 at once.
                totalActionRatio = lookupActionSupplyTarget.ApprovedDosis ?? 0;
                if (totalActionRatio == 0)
                {
                    return totalActionRatio;
                }

                // Uses the surface unit configured for the normal plot kind; without one the raw
                // approved dose is returned.
                var plotKindSurfaceUnit = SettingsManager.GetSettings<UnitSettings>().PlotKindSurfaceUnitCollection.FirstOrDefault(item => item.PlotKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(PlotKindSurfaceUnitType.Normal), CultureInfo.CurrentCulture));
                if (plotKindSurfaceUnit == null)
                {
                    return totalActionRatio;
                }
                var plotKindSurfaceUnitData = LookupUnitDataProviderApplicationDescription.GetEntity(plotKindSurfaceUnit.UnitId);
                var ratioUnitData = LookupUnitDataProviderApplicationDescription.GetEntity(lookupActionSupplyTarget.DenominatorUnitId.Value);
                if (plotKindSurfaceUnitData != null && ratioUnitData != null)
                {
                    // Converted from the target's denominator unit to the plot surface unit: dose
                    // 3, surface conversion 1, denominator conversion 0.5 give 6. If either unit
                    // is missing the raw dose is kept.
                    totalActionRatio = totalActionRatio * plotKindSurfaceUnitData.Conversion / ratioUnitData.Conversion;
                }
            }
            return totalActionRatio;
        }

		/// <summary>
		/// Returns the target's approved dose, scaled for per-litre units; null when the module,
		/// target key, approved dose, denominator id or unit is missing, and 0 when the key does
		/// not resolve to a lookup entry.
		/// </summary>
		public decimal? GetApprovedRatio()
        {
            if (Module == null)
            {
                return null;
            }
            decimal totalApprovedRatio = 0;

            if (ActionSupplyTargetId == null)
            {
                return null;
            }

            LookupActionSupplyTarget lookupActionSupplyTarget = LookupActionSupplyTargetDataProviderDescription.GetEntity(ActionSupplyTargetId);

            if (lookupActionSupplyTarget == null)
            {
                return totalApprovedRatio;
            }

            if (lookupActionSupplyTarget.ApprovedDosis == null)
            {
                return null;
            }

            if (lookupActionSupplyTarget.DenominatorUnitId == null)
            {
                return null;
            }

            LookupUnit denominatorUnitData = LookupUnitDataProviderApplicationDescription.GetEntity(lookupActionSupplyTarget.DenominatorUnitId.Value);
            if (denominatorUnitData == null)
            {
                return null;
            }

            decimal factor = 1;
            // For per-litre units the factor is 100 / conversion: dose 0.5 with conversion 10
            // gives 0.5 * 10 = 5. Other units keep a factor of 1.
            if (denominatorUnitData.UnitKinds == UnitKinds.UnitPerL)
            {
                factor /= denominatorUnitData.Conversion;
                factor *= 100;
            }

            return lookupActionSupplyTarget.ApprovedDosis * factor;
        }

        /// <summary>
        /// Converts an action ratio into a sowing density for seed products, either through the
        /// thousand-grain weight (Pmg) for per-volume units or through the seed count per dose; the
        /// result value stays null whenever an input needed is missing.
        /// </summary>
        public BusinessResult<decimal?> ComputedSowingDensity(decimal actionRatio, ActionSupplyView actionSupplyView, LookupSupply lookupSupply)
        {
            const int gramPerKilogram = 1000;

            var result = new BusinessResult<decimal?>();
            var unit = LookupUnitDataProviderApplicationDescription.GetEntity(lookupSupply.UnitId);
            if (unit == null)
            {
                return result;
            }

            decimal surfaceUnitConversion = GetPlotSurfaceUnitConversion();
            decimal quantityUnitConversion = unit.Conversion * gramPerKilogram;
            decimal? densityConversion = DensityConversion();
            // Any zero conversion or density aborts with an empty result, which also avoids the
            // divisions below.
            if (0 == surfaceUnitConversion || 0 == quantityUnitConversion || null == densityConversion || densityConversion == 0)
            {
                return result;
            }

            /*
             * Note : La densité en kg/hl est utilisée pour el cas d'un phyto de type UUL
             */

            // saisie en UU/ha -> kg/ha
            if ((unit.UnitKinds & UnitKinds.PerVolume) == UnitKinds.PerVolume)
            {
                // The per-volume case needs a non-zero Pmg, since it divides by it; without one
                // the result stays null.
                if (actionSupplyView.Pmg.HasValue && actionSupplyView.Pmg.Value != 0)
                {
                    // action ratio (en UU/ha) / 100 pour une parcelle entière mais il faudra peut être diviser par la surface de l'action en mode fiche de travail
                    result.Value = (actionRatio / surfaceUnitConversion * quantityUnitConversion / actionSupplyView.Pmg) * gramPerKilogram / densityConversion;
                }
            }
            // saisie en kernel/ha converti en kg par ha : densité de semis
            else if(lookupSupply.DoseSeedNumber != 0)
            {
                // action ratio (en UU/ha) / 100 pour une parcelle entière mais il faudra peut être diviser par la surface de l'action en mode fiche de travail
                result.Value = (actionRatio / surfaceUnitConversion * lookupSupply.DoseSeedNumber) / densityConversion;
            }
            return result;
        }

		/// <summary>
		/// Conversion of the action's surface unit; 1 when there is no action view or unit, so
		/// callers can divide by it.
		/// </summary>
		public decimal GetPlotSurfaceUnitConversion()
        {
            var actionView = GetActionView();
            if (actionView != null)
            {
                var unitData = LookupUnitDataProviderApplicationDescription.GetEntity(actionView.SurfaceUnitId);
                if (unitData != null)
                {
                    return unitData.Conversion;
                }
            }
            return 1;
        }

        /// <summary>
        /// Reads the PMG-and-density unit of the action's operation; needs an action view with a
        /// description and a matching operation, and returns 0 when the unit has no conversion.
        /// </summary>
        public decimal DensityConversion()
        {
            LookupOperation lookupData = LookupOperationDataProviderDescription.GetEntity(GetActionView().ActionDescription.OperationId);
            var unitConversion = LookupUnitDataProviderApplicationDescription.GetUnitConversion(lookupData.PMGandDensityUnitId);

            if (unitConversion != null)
                return unitConversion.Value;
            return 0;
        }

        #endregion

        #region UnitName

        /// <summary>
        /// Symbol of the product's unit, or an empty string without a product, module, product
        /// lookup or unit.
        /// </summary>
        [DependOn(nameof(ProdFactId))]
        public string UnitName
        {
            get
            {
                if (ProdFactId != Guid.Empty && Module != null)
                {
                    var lookupSupplyData = LookupSupplyDataProviderDescription.GetEntity(ProdFactId);
                    if (lookupSupplyData != null)
                    {
                        var unitData = LookupUnitDataProviderApplicationDescription.GetEntity(lookupSupplyData.UnitId);
                        if (unitData != null)
                        {
                            return unitData.Symbol;
                        }
                    }
                }
                return string.Empty;
            }
        }

        [DependOn(nameof(ProdFactId))]
        public string UnitNameInSynthesis
        {
            get
            {
                if (ProdFactId != Guid.Empty && Module != null)
                {
                    var lookupSupplyData = LookupSupplyDataProviderDescription.GetEntity(ProdFactId);
                    if (lookupSupplyData != null)
                    {
                        // Water-kind organic products show a fixed resource text in the synthesis
                        // instead of their unit symbol.
                        if (EnumHelperPV.EnumValueOf<SupplyKinds>(lookupSupplyData.SupplyKindId.ToString()) == SupplyKinds.OrganicFertilizer_Water)
                        {
                            return ApplicationResources.Instance.GetString("Core.Action.InputActionForm.WaterDoseInSynthesis");
                        }

                        return UnitName;
                    }
                }
                return string.Empty;
            }
        }

        #endregion

        #region Flag update

        /// <summary>
        /// True when any support needs a ferti computation; used by the intake dose tooltip.
        /// </summary>
        internal bool GetFertiComputeNeeded()
        {
            bool result = false;
            if (ActionSupportProdFacts != null)
            {
                result = ActionSupportProdFacts.Any(item => item.IsFertiComputeNeeded);
            }
            return result;
        }

        #endregion

        #region TotalActionSowingDensity

        /// <summary>
        /// Last computed or entered sowing density; the getter returns it unchanged when the
        /// product is not a seed or has neither Pmg nor seed count.
        /// </summary>
        private decimal? _totalActionSowingDensity;

        [DependOn(nameof(TotalActionQuantity))]
        [DependOn(nameof(TotalActionRatio))]
        public decimal? TotalActionSowingDensity
        {
            get
            {
                Guid correspondingSupplyId = ProdFactId;
                if (Module != null)
                {
                    var lookupSupplyData = LookupSupplyDataProviderDescription.GetEntity(correspondingSupplyId);
                    if (lookupSupplyData != null && lookupSupplyData.SupplyCategory == SupplyCategories.Seed)
                    {
                        // Recomputed from TotalActionRatio only when Pmg is set or the seed count
                        // per dose is non-zero; ComputedSowingDensity can still yield null.
                        if (Pmg != null || lookupSupplyData.DoseSeedNumber != 0)
                        {
                            BusinessResult<decimal?> computedSowingDensity = ComputedSowingDensity(TotalActionRatio, this, lookupSupplyData);
                            CheckBusinessResult(computedSowingDensity);
                            _totalActionSowingDensity = computedSowingDensity.Value;
                        }
                    }
                }
                return _totalActionSowingDensity;
            }
            set
            {
                // Zero, negative or null values clear the cached density, but the raw value is
                // still written to the supports below.
                if (value > 0m)
                {
                    _totalActionSowingDensity = value;
                }
                else
                {
                    _totalActionSowingDensity = null;
                }

                if (ActionSupportProdFacts != null)
                {
                    foreach (ActionSupportSupplyView actionSupportSupplyView in ActionSupportProdFacts)
                    {
                        if (!actionSupportSupplyView.IsEditing)
                        {
                            actionSupportSupplyView.BeginEdit();
                        }
                        // Each support gets the value, and its sowing density property is raised
                        // explicitly so bound cells refresh.
                        actionSupportSupplyView.SowingDensity = value;
                        ((InputPropertyDescriptor<ActionSupportSupply, ActionSupportSupplyView, decimal?>)ActionSupportSupplyView.SowingDensityProperty).RaiseProperty(actionSupportSupplyView);
                    }
                    // The change notification for this property is raised only when supports
                    // exist.
                    RaisePropertyChanged(nameof(TotalActionSowingDensity));
                }
            }
        }

        public static readonly ViewValueProperty<ActionSupplyView, decimal?> TotalActionSowingDensityProperty =
            new ViewValueProperty<ActionSupplyView, decimal?>(nameof(TotalActionSowingDensity));
        #endregion

        #region ActionIntakeDose

        /// <summary>
        /// Supply-level intake doses per element: user edits are pushed to the supports by
        /// ActionIntakeDoseProperty_Changed, and UpdateActionIntakeDose sets them back from the
        /// supports.
        /// </summary>
        public static readonly ViewValueProperty<ActionSupply, ActionSupplyView, decimal?> ActionIntakeDoseNProperty =
            new ViewValueProperty<ActionSupply, ActionSupplyView, decimal?>(nameof(ActionIntakeDoseN));

        public decimal? ActionIntakeDoseN
        {
            get { return GetValue(ActionIntakeDoseNProperty); }
            set { SetValue(ActionIntakeDoseNProperty, value); }
        }

        public static readonly ViewValueProperty<ActionSupply, ActionSupplyView, decimal?> ActionIntakeDosePProperty =
            new ViewValueProperty<ActionSupply, ActionSupplyView, decimal?>(nameof(ActionIntakeDoseP));

        public decimal? ActionIntakeDoseP
        {
            get { return GetValue(ActionIntakeDosePProperty); }
            set { SetValue(ActionIntakeDosePProperty, value); }
        }

        public static readonly ViewValueProperty<ActionSupply, ActionSupplyView, decimal?> ActionIntakeDoseKProperty =
            new ViewValueProperty<ActionSupply, ActionSupplyView, decimal?>(nameof(ActionIntakeDoseK));

        public decimal? ActionIntakeDoseK
        {
            get { return GetValue(ActionIntakeDoseKProperty); }
            set { SetValue(ActionIntakeDoseKProperty, value); }
        }

        public static readonly ViewValueProperty<ActionSupply, ActionSupplyView, decimal?> ActionIntakeDoseCaProperty =
            new ViewValueProperty<ActionSupply, ActionSupplyView, decimal?>(nameof(ActionIntakeDoseCa));

        public decimal? ActionIntakeDoseCa
        {
            get { return GetValue(ActionIntakeDoseCaProperty); }
            set { SetValue(ActionIntakeDoseCaProperty, value); }
        }

        public static readonly ViewValueProperty<ActionSupply, ActionSupplyView, decimal?> ActionIntakeDoseMGProperty =
            new ViewValueProperty<ActionSupply, ActionSupplyView, decimal?>(nameof(ActionIntakeDoseMG));

        public decimal? ActionIntakeDoseMG
        {
            get { return GetValue(ActionIntakeDoseMGProperty); }
            set { SetValue(ActionIntakeDoseMGProperty, value); }
        }

        public static readonly ViewValueProperty<ActionSupply, ActionSupplyView, decimal?> ActionIntakeDoseSProperty =
            new ViewValueProperty<ActionSupply, ActionSupplyView, decimal?>(nameof(ActionIntakeDoseS));

        public decimal? ActionIntakeDoseS
        {
            get { return GetValue(ActionIntakeDoseSProperty); }
            set { SetValue(ActionIntakeDoseSProperty, value); }
        }

        /// <summary>
        /// Sets the supply-level dose for an element to the worked-surface-weighted average of the
        /// support doses; non-effluent products get null.
        /// </summary>
        public void UpdateActionIntakeDose(FertiElements fertiElement)
        {
            LookupSupply lookupSupplyData = CurrentSupply;
            if (lookupSupplyData != null && lookupSupplyData.SupplyCategory == SupplyCategories.Effluent)
            {
                if (ActionSupportProdFacts == null)
                {
                    return;
                }

                decimal totalPlotSurfaceUnitRatio = 0;
                decimal total = 0;
                bool isIntakeDoseDefined = false;
                foreach (ActionSupportSupplyView actionSupportSupplyView in ActionSupportProdFacts)
                {
                    // Supports with no matching plot view are skipped and count neither in the
                    // surface nor in the total.
                    var actionPlot = GetActionPlotView(actionSupportSupplyView.SupportId);
                    if (actionPlot == null)
                    {
                        continue;
                    }

                    totalPlotSurfaceUnitRatio += actionPlot.WorkedSurface.GetValueOrDefault();
                    decimal? actionIntakeDose;
                    // For N, supports with an intake before winter contribute their before-winter
                    // dose instead of the regular one.
                    if (fertiElement == FertiElements.N && actionSupportSupplyView.HasIntakeBeforeWinter)
                    {
                        actionIntakeDose = actionSupportSupplyView.GetIntakeDoseBeforeWinter(fertiElement);
                    }
                    else
                    {
                        actionIntakeDose = actionSupportSupplyView.GetActionIntakeDose(fertiElement);
                    }
                    // A support without a dose adds 0 to the total but its surface still counts: 2
                    // ha at 30 and 3 ha with no dose give 60 / 5 = 12.
                    total += actionPlot.WorkedSurface.GetValueOrDefault() * (actionIntakeDose ?? 0m);

                    if (actionIntakeDose != null)
                    {
                        isIntakeDoseDefined = true;
                    }
                }
                // If no support has a dose the result is null rather than 0.
                if (!isIntakeDoseDefined)
                {
                    SetActionIntakeDose(fertiElement, null);
                    return;
                }

                // A zero total surface gives 0, avoiding a division by zero.
                if (totalPlotSurfaceUnitRatio == 0)
                {
                    SetActionIntakeDose(fertiElement, 0);
                    return;
                }

                // 2 ha at 30 and 3 ha at 50 give (60 + 150) / 5 = 42.
                SetActionIntakeDose(fertiElement, total / totalPlotSurfaceUnitRatio);
            }
            else
            {
                SetActionIntakeDose(fertiElement, null);
            }
        }

        #endregion ActionIntakeDose

        #region PersistenceCellOverrideRightType

        /// <summary>
        /// Mise en forme des cellules des persistances
        /// </summary>
        [DependOn(nameof(ProdFactId))]
        [DependOn(nameof(ActionSupportProdFacts) + "[AnyItems]." + nameof(ActionSupportSupplyView.SupportId))]
        [DependOn(nameof(ActionSupportProdFacts) + ".Count")]
        public RightType PersistenceCellOverrideRightType
        {
            // Persistence is editable only for one specific phyto supply kind, and only when at
            // least one support's persistence cell is FullAccess.
            get
            {
                if (GuidHelper.IsNullOrEmpty(ProdFactId))
                {
                    return RightType.Read;
                }
                var selectedSupply = LookupSupplyDataProviderDescription.GetEntity(ProdFactId);
                if (selectedSupply == null || selectedSupply.SupplyKindId != Convert.ToInt32(EnumHelperPV.StringValueOf(SupplyKinds.PhytoSpecificWithNoDrenchMixUsageWarning)))
                {
                    return RightType.Read;
                }
                if (ActionSupportProdFacts == null || ActionSupportProdFacts.All(item => item.PersistenceCellOverrideRightType != RightType.FullAccess))
                {
                    return RightType.Read;
                }
                return RightType.FullAccess;
            }
        }

        #endregion PersistenceCellOverrideRightType

        #region Mise en forme

        [DependOn(nameof(ProdFactId))]
        public RightType SupplyCellRightType
        {
            get
            {
                // The supply cell becomes editable once a product is chosen.
                if (ProdFactId != Guid.Empty)
                {
                    return RightType.FullAccess;
                }
                return RightType.Read;
            }
        }

        [DependOn(nameof(ProdFactId))]
        public RightType R10WasteAndSludgeApplicationCellOverrideRightType
        {
            get
            {
                // R10 waste and sludge application are editable only for organic supply kinds
                // listed by CuadernoActionRule.
                if (ProdFactId != Guid.Empty && CuadernoActionRule.GetOrganicSupplyKinds().Contains(CurrentSupply.SupplyKindId))
                {
                    return RightType.FullAccess;
                }
                return RightType.Read;
            }
        }

        [DependOn(nameof(ProdFactId))]
        public RightType RatioCellOverrideRightType
        {
            get
            {
                if (ProdFactId != Guid.Empty)
                {
                    return RightType.FullAccess;
                }
                return RightType.Read;
            }
        }

        [DependOn(nameof(ProdFactId))]
        public RightType SowingDensityCellOverrideRightType
        {
            // Sowing density is editable for seed products whose unit is per volume or whose seed
            // count per dose is positive; the module must be set for the unit lookup.
            get
            {
                if (ProdFactId != Guid.Empty)
                {
                    var selectedSupply = LookupSupplyDataProviderDescription.GetEntity(ProdFactId);
                    if (selectedSupply != null && selectedSupply.SupplyCategory == SupplyCategories.Seed && Module != null)
                    {
                        var unitData = LookupUnitDataProviderApplicationDescription.GetEntity(selectedSupply.UnitId);
                        if (unitData != null)
                        {
                            if ((unitData.UnitKinds & UnitKinds.PerVolume) == UnitKinds.PerVolume)
                            {
                                return RightType.FullAccess;
                            }
                            if (selectedSupply.DoseSeedNumber > 0)
                            {
                                return RightType.FullAccess;
                            }
                        }
                    }
                }
                return RightType.Read;
            }
        }

        [DependOn(nameof(ProdFactId))]
        public RightType PmgCellOverrideRightType
        {
            get
            {
                if (ProdFactId != Guid.Empty)
                {
                    var selectedSupply = LookupSupplyDataProviderDescription.GetEntity(ProdFactId);
                    // Pmg is editable only for seed products.
                    if (selectedSupply != null && selectedSupply.SupplyCategory == SupplyCategories.Seed)
                    {
                        return RightType.FullAccess;
                    }
                }
                return RightType.Read;
            }
        }

        /// <summary>
        /// Mise en forme de la cellule cible
        /// </summary>
        [DependOn(nameof(ProdFactId))]
        public RightType TargetCellOverrideRightType
        {
            get
            {
                if (ProdFactId != Guid.Empty)
                {
                    var selectedSupply = LookupSupplyDataProviderDescription.GetEntity(ProdFactId);
                    // The category is tested as a flag, so any category that includes the phyto
                    // bit enables the target cell.
                    if (selectedSupply != null && (selectedSupply.SupplyCategory & SupplyCategories.Phyto) == SupplyCategories.Phyto)
                    {
                        return RightType.FullAccess;
                    }
                }
                return RightType.Read;
            }
        }

        [DependOn(nameof(ProdFactId))]
        public RightType TargetImageCellOverrideRightType
        {
            get
            {
                // Returns None (hidden) unless the function coded "99" exists with FullAccess and
                // a phyto product is chosen.
                var fct = FunctionManager.Instance.GetFunction("99");
                if (fct == null || fct.RightType != RightType.FullAccess || ProdFactId == Guid.Empty)
                {
                    return RightType.None;
                }

                var selectedSupply = LookupSupplyDataProviderDescription.GetEntity(ProdFactId);
                if (selectedSupply != null && (selectedSupply.SupplyCategory & SupplyCategories.Phyto) == SupplyCategories.Phyto)
                {
                    return RightType.FullAccess;
                }
                return RightType.None;
            }
        }

        [DependOn(nameof(ProdFactId))]
        public string Name
        {
            get
            {
                string result = string.Empty;
                if (ProdFactId != Guid.Empty && Module != null)
                {
                    var lookupSupplyData = LookupSupplyDataProviderDescription.GetEntity(ProdFactId);
                    // Falls back to an empty string when the product has no name or no lookup
                    // entry.
                    if (lookupSupplyData != null && lookupSupplyData.Name != string.Empty)
                    {
                        result = lookupSupplyData.Name;
                    }
                }
                return result;
            }
        }

		/// <summary>
		/// Mise en forme de la cellule numéro de lot
		/// </summary>
		[DependOn(nameof(ProdFactId))]
		public RightType BatchNumberCellOverrideRightType
        {
            get
            {
				// Batch numbers can be entered once a product is chosen.
				if (!GuidHelper.IsNullOrEmpty(ProdFactId))
				{
					return RightType.FullAccess;
				}

				return RightType.Read;
			}
		}

        /// <summary>
        /// Mise en forme de la cellule commentaire
        /// </summary>
        [DependOn(nameof(ProdFactId))]
        public RightType ActionSupplyCommentOverrideRightType
        {
            get
            {
                // The comment is editable once a product is chosen and the module is set.
                if (ProdFactId != Guid.Empty && Module != null)
                {
                    return RightType.FullAccess;
                }

                return RightType.Read;
            }
        }

		/// <summary>
		/// Mis en forme de la cellule du ratio total approuvé
		/// </summary>
		[DependOn(nameof(ApprovedRatio))]
		[DependOn(nameof(TotalActionRatio))]
		[DependOn(nameof(TotalActionSupplyDrenchRatio))]
		public decimal? AppliedOverApprovedRatio
        {
			// Applied dose as a percentage of the approved ratio, capped at 999.99: ratio 1.2 over
			// approved 1.0 gives 120, 12 over 1 gives 1200 and so 999.99.
			get
			{
                decimal MaxDose = 100;
                decimal MaxRatio = 1000;

                // No approved ratio, or an approved ratio of 0, gives null and avoids a division
                // by zero.
                if (this.ApprovedRatio.GetValueOrDefault() == 0)
                {
                    return null;
                }

                LookupActionSupplyTarget actionSupplyTargetLookup = LookupActionSupplyTargetDataProviderDescription.GetEntity(ActionSupplyTargetId);

                // Per-litre targets compare the drench ratio; all others compare TotalActionRatio.
                if (LookupUnitDataProviderApplicationDescription.GetEntity((Guid)actionSupplyTargetLookup.DenominatorUnitId).UnitKinds == UnitKinds.UnitPerL)
                {
                    decimal? AppliedOverApprovedRatio = (this.TotalActionSupplyDrenchRatio / this.ApprovedRatio);
                    decimal? Result = AppliedOverApprovedRatio * MaxDose;

                    return Result >= MaxRatio ? new decimal(999.99) : Result;

                }
                else
                {
                    decimal? AppliedOverApprovedRatio = (this.TotalActionRatio / this.ApprovedRatio);
                    decimal? Result = AppliedOverApprovedRatio * MaxDose;

                    return Result >= MaxRatio ? new decimal(999.99) : Result;
                }
			}
		}

        /// <summary>
        /// Retourne RightType.FullAccess si l'action contient de la solution de traitement
        /// </summary>
        [DependOn(nameof(ProdFactId))]
        public RightType HasActionSupply
        {
            // Read when no product is chosen, FullAccess once one is.
            get
            {
                if (GuidHelper.IsNullOrEmpty(ProdFactId))
                {
					return RightType.Read;
                }
                return RightType.FullAccess;
            }
        }

        #endregion
    }
}
