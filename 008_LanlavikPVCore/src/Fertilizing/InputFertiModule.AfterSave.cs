/*
 * Connects the fertilizing input module to the property descriptors of its views, then turns the
 * events they raise into module work. The Init methods reach each descriptor through the view type
 * rather than through a view instance, so the handlers sit on shared descriptor objects, and a
 * second call to any Init method would attach every handler again. The remaining handlers react to
 * edits, notifications and saves: they reload effluent stock, recompute the selected surface,
 * recompute after rainfall edits, and run business checks and the active diagnosis after a
 * successful save. RefreshMapAfterSave collects map object ids from the added and modified entity
 * lists and refreshes map aspects and labels for them.
 */
using System.Linq;

namespace Lanlavik.PV.Core.Fertilizing {
    
    public partial class InputFertiModule : Lanlavik.PV.Core.UIEntityForm.PVModule<Lanlavik.PV.Common.Fertilizing.FertiPlot, Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotView>, Lanlavik.PV.Core.Parcels.Plot.IEnvironmentInfo, Lanlavik.PV.Core.Action.IActionModal<InputFertiModule, Lanlavik.PV.Common.Fertilizing.FertiPlot, Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotView> {
        
        /// <summary>
        /// Subscribes to three properties of the OAD description view: the fertilizing id (Guid?),
        /// the variety (int?) and the associated crop (FarmstarCropAssociated). Each property has
        /// its own handler. The cast to UpdatablePropertyDescriptor with the matching value type is
        /// needed to reach the typed Changed event, so a change to a property's value type must
        /// also change its cast here.
        /// </summary>
        private void InitOADDescriptionViewEvents() {
            ((Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyDescriptor<Lanlavik.PV.Common.Fertilizing.OADDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.OADDescriptionView, System.Nullable<System.Guid>>)(Lanlavik.PV.Core.Fertilizing.InputFerti.OADDescriptionView.OADFertilizingIdProperty)).Changed += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Fertilizing.OADDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.OADDescriptionView, System.Nullable<System.Guid>>>(OADFertilizingIdProperty_Changed);
            ((Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyDescriptor<Lanlavik.PV.Common.Fertilizing.OADDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.OADDescriptionView, System.Nullable<int>>)(Lanlavik.PV.Core.Fertilizing.InputFerti.OADDescriptionView.OADFarmstarVarietyProperty)).Changed += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Fertilizing.OADDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.OADDescriptionView, System.Nullable<int>>>(OADFarmstarVarietyProperty_Changed);
            ((Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyDescriptor<Lanlavik.PV.Common.Fertilizing.OADDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.OADDescriptionView, Lanlavik.PV.Common.Fertilizing.FarmstarCropAssociated>)(Lanlavik.PV.Core.Fertilizing.InputFerti.OADDescriptionView.OADFarmstarCropAssociatedIdProperty)).Changed += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Fertilizing.OADDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.OADDescriptionView, Lanlavik.PV.Common.Fertilizing.FarmstarCropAssociated>>(OADFarmstarCropAssociatedIdProperty_Changed);
        }
        
        /// <summary>
        /// Attaches one DeleteItems handler to the previous input fertilizer list, then points
        /// twelve dose properties at the single PreviousInputDescriptionProperty_Changed handler.
        /// These are previous N, P, K, MG and Ca, penultimate P, K, MG and Ca, and the minus-3,
        /// minus-4 and minus-5 Ca doses. A new dose field is not watched until its own subscription
        /// line is added here.
        /// </summary>
        private void InitPreviousInputDescriptionViewEvents() {
            ((Lanlavik.Windows.Data.PropertyDescription.ListPropertyDescriptor<Lanlavik.PV.Common.Fertilizing.PreviousInputDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView, Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputFertilizerView, Lanlavik.Windows.Data.ListView<Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputFertilizerView>>)(Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView.PreviousInputFertilizersProperty)).DeleteItems += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.DeleteItemsEventArgs<Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputFertilizerView>>(PreviousInputFertilizersProperty_DeleteItems);
            ((Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyDescriptor<Lanlavik.PV.Common.Fertilizing.PreviousInputDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView, System.Nullable<int>>)(Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView.PreviousMineralIntakeDoseNProperty)).Changed += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Fertilizing.PreviousInputDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView, System.Nullable<int>>>(PreviousInputDescriptionProperty_Changed);
            ((Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyDescriptor<Lanlavik.PV.Common.Fertilizing.PreviousInputDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView, System.Nullable<int>>)(Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView.PreviousMineralIntakeDosePProperty)).Changed += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Fertilizing.PreviousInputDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView, System.Nullable<int>>>(PreviousInputDescriptionProperty_Changed);
            ((Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyDescriptor<Lanlavik.PV.Common.Fertilizing.PreviousInputDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView, System.Nullable<int>>)(Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView.PreviousMineralIntakeDoseKProperty)).Changed += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Fertilizing.PreviousInputDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView, System.Nullable<int>>>(PreviousInputDescriptionProperty_Changed);
            ((Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyDescriptor<Lanlavik.PV.Common.Fertilizing.PreviousInputDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView, System.Nullable<int>>)(Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView.PreviousMineralIntakeDoseMGProperty)).Changed += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Fertilizing.PreviousInputDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView, System.Nullable<int>>>(PreviousInputDescriptionProperty_Changed);
            ((Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyDescriptor<Lanlavik.PV.Common.Fertilizing.PreviousInputDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView, System.Nullable<int>>)(Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView.PreviousMineralIntakeDoseCaProperty)).Changed += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Fertilizing.PreviousInputDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView, System.Nullable<int>>>(PreviousInputDescriptionProperty_Changed);
            ((Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyDescriptor<Lanlavik.PV.Common.Fertilizing.PreviousInputDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView, System.Nullable<int>>)(Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView.PenultimateMineralIntakeDosePProperty)).Changed += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Fertilizing.PreviousInputDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView, System.Nullable<int>>>(PreviousInputDescriptionProperty_Changed);
            ((Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyDescriptor<Lanlavik.PV.Common.Fertilizing.PreviousInputDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView, System.Nullable<int>>)(Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView.PenultimateMineralIntakeDoseKProperty)).Changed += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Fertilizing.PreviousInputDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView, System.Nullable<int>>>(PreviousInputDescriptionProperty_Changed);
            ((Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyDescriptor<Lanlavik.PV.Common.Fertilizing.PreviousInputDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView, System.Nullable<int>>)(Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView.PenultimateMineralIntakeDoseMGProperty)).Changed += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Fertilizing.PreviousInputDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView, System.Nullable<int>>>(PreviousInputDescriptionProperty_Changed);
            ((Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyDescriptor<Lanlavik.PV.Common.Fertilizing.PreviousInputDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView, System.Nullable<int>>)(Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView.PenultimateMineralIntakeDoseCaProperty)).Changed += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Fertilizing.PreviousInputDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView, System.Nullable<int>>>(PreviousInputDescriptionProperty_Changed);
            ((Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyDescriptor<Lanlavik.PV.Common.Fertilizing.PreviousInputDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView, System.Nullable<int>>)(Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView.Minus3MineralIntakeDoseCaProperty)).Changed += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Fertilizing.PreviousInputDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView, System.Nullable<int>>>(PreviousInputDescriptionProperty_Changed);
            ((Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyDescriptor<Lanlavik.PV.Common.Fertilizing.PreviousInputDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView, System.Nullable<int>>)(Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView.Minus4MineralIntakeDoseCaProperty)).Changed += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Fertilizing.PreviousInputDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView, System.Nullable<int>>>(PreviousInputDescriptionProperty_Changed);
            ((Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyDescriptor<Lanlavik.PV.Common.Fertilizing.PreviousInputDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView, System.Nullable<int>>)(Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView.Minus5MineralIntakeDoseCaProperty)).Changed += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Fertilizing.PreviousInputDescription, Lanlavik.PV.Core.Fertilizing.InputFerti.PreviousInputDescriptionView, System.Nullable<int>>>(PreviousInputDescriptionProperty_Changed);
        }
        
        /// <summary>
        /// Binds InclusiveDoseBeforeIntakeCrop on the result view for each of the six nutrient
        /// result types (N, P, K, MG, S, CaO) to the same handler name. Each binding uses a
        /// different closed generic args type, so the name must resolve to a handler that accepts
        /// every one of them. Only the N result view also has IsInclusiveDoseModified watched.
        /// </summary>
        private void InitFertiPlotResultViewEvents() {
            ((Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyDescriptor<Lanlavik.PV.Common.Fertilizing.FertiPlotNResult, Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotResultView<Lanlavik.PV.Common.Fertilizing.FertiPlotNResult>, System.Nullable<decimal>>)(Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotResultView<Lanlavik.PV.Common.Fertilizing.FertiPlotNResult>.InclusiveDoseBeforeIntakeCropProperty)).Changed += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Fertilizing.FertiPlotNResult, Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotResultView<Lanlavik.PV.Common.Fertilizing.FertiPlotNResult>, System.Nullable<decimal>>>(InclusiveDoseBeforeIntakeCropProperty_Changed);
            ((Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyDescriptor<Lanlavik.PV.Common.Fertilizing.FertiPlotPResult, Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotResultView<Lanlavik.PV.Common.Fertilizing.FertiPlotPResult>, System.Nullable<decimal>>)(Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotResultView<Lanlavik.PV.Common.Fertilizing.FertiPlotPResult>.InclusiveDoseBeforeIntakeCropProperty)).Changed += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Fertilizing.FertiPlotPResult, Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotResultView<Lanlavik.PV.Common.Fertilizing.FertiPlotPResult>, System.Nullable<decimal>>>(InclusiveDoseBeforeIntakeCropProperty_Changed);
            ((Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyDescriptor<Lanlavik.PV.Common.Fertilizing.FertiPlotKResult, Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotResultView<Lanlavik.PV.Common.Fertilizing.FertiPlotKResult>, System.Nullable<decimal>>)(Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotResultView<Lanlavik.PV.Common.Fertilizing.FertiPlotKResult>.InclusiveDoseBeforeIntakeCropProperty)).Changed += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Fertilizing.FertiPlotKResult, Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotResultView<Lanlavik.PV.Common.Fertilizing.FertiPlotKResult>, System.Nullable<decimal>>>(InclusiveDoseBeforeIntakeCropProperty_Changed);
            ((Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyDescriptor<Lanlavik.PV.Common.Fertilizing.FertiPlotMGResult, Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotResultView<Lanlavik.PV.Common.Fertilizing.FertiPlotMGResult>, System.Nullable<decimal>>)(Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotResultView<Lanlavik.PV.Common.Fertilizing.FertiPlotMGResult>.InclusiveDoseBeforeIntakeCropProperty)).Changed += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Fertilizing.FertiPlotMGResult, Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotResultView<Lanlavik.PV.Common.Fertilizing.FertiPlotMGResult>, System.Nullable<decimal>>>(InclusiveDoseBeforeIntakeCropProperty_Changed);
            ((Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyDescriptor<Lanlavik.PV.Common.Fertilizing.FertiPlotSResult, Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotResultView<Lanlavik.PV.Common.Fertilizing.FertiPlotSResult>, System.Nullable<decimal>>)(Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotResultView<Lanlavik.PV.Common.Fertilizing.FertiPlotSResult>.InclusiveDoseBeforeIntakeCropProperty)).Changed += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Fertilizing.FertiPlotSResult, Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotResultView<Lanlavik.PV.Common.Fertilizing.FertiPlotSResult>, System.Nullable<decimal>>>(InclusiveDoseBeforeIntakeCropProperty_Changed);
            ((Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyDescriptor<Lanlavik.PV.Common.Fertilizing.FertiPlotCaOResult, Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotResultView<Lanlavik.PV.Common.Fertilizing.FertiPlotCaOResult>, System.Nullable<decimal>>)(Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotResultView<Lanlavik.PV.Common.Fertilizing.FertiPlotCaOResult>.InclusiveDoseBeforeIntakeCropProperty)).Changed += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Fertilizing.FertiPlotCaOResult, Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotResultView<Lanlavik.PV.Common.Fertilizing.FertiPlotCaOResult>, System.Nullable<decimal>>>(InclusiveDoseBeforeIntakeCropProperty_Changed);
            ((Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyDescriptor<Lanlavik.PV.Common.Fertilizing.FertiPlotNResult, Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotNResultView, System.Nullable<bool>>)(Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotNResultView.IsInclusiveDoseModifiedProperty)).Changed += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Fertilizing.FertiPlotNResult, Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotNResultView, System.Nullable<bool>>>(IsInclusiveDoseModifiedProperty_Changed);
        }
        
        /// <summary>
        /// Hooks the whole-entity events of the plot view, then uses the same ActionsProperty
        /// descriptor under two casts. The read-only cast supplies LoadingValueOnVisible, which
        /// loads actions only when the list is shown. The list cast supplies PreviewDeleteItems,
        /// DeleteItems and DeleteRequestMessage, which cover the deletion of action rows.
        /// </summary>
        private void InitFertiPlotViewEvents() {
            // Initialized is raised on the entity-instance descriptor of the plot view, not on a
            // single property, so its handler sees the view as a whole once it has been set up.
            Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotView.FertiPlotViewInstance.Initialized += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyInitializedEventArgs<Lanlavik.PV.Common.Fertilizing.FertiPlot, Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotView>>(FertiPlotViewInstance_Initialized);
            // Validating is also an entity-level event, letting the handler check the plot view as
            // a whole rather than one field at a time.
            Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotView.FertiPlotViewInstance.Validating += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyValidatingEventArgs<Lanlavik.PV.Common.Fertilizing.FertiPlot, Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotView>>(FertiPlotViewInstance_Validating);
            ((Lanlavik.Windows.Data.PropertyDescription.ReadOnlyPropertyDescriptor<Lanlavik.PV.Common.Fertilizing.FertiPlot, Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotView, Lanlavik.Windows.Data.ListView<Lanlavik.PV.Core.Action.InputAction.ActionView>>)(Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotView.ActionsProperty)).LoadingValueOnVisible += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.LoadingOnVisibleEventArgs<Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotView>>(ActionsProperty_LoadingValueOnVisible);
            ((Lanlavik.Windows.Data.PropertyDescription.ListPropertyDescriptor<Lanlavik.PV.Common.Fertilizing.FertiPlot, Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotView, Lanlavik.PV.Common.Action.Action, Lanlavik.PV.Core.Action.InputAction.ActionView, Lanlavik.Windows.Data.ListView<Lanlavik.PV.Core.Action.InputAction.ActionView>>)(Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotView.ActionsProperty)).PreviewDeleteItems += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.PreviewDeleteItemsEventArgs<Lanlavik.PV.Core.Action.InputAction.ActionView>>(ActionsProperty_PreviewDeleteItems);
            ((Lanlavik.Windows.Data.PropertyDescription.ListPropertyDescriptor<Lanlavik.PV.Common.Fertilizing.FertiPlot, Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotView, Lanlavik.PV.Common.Action.Action, Lanlavik.PV.Core.Action.InputAction.ActionView, Lanlavik.Windows.Data.ListView<Lanlavik.PV.Core.Action.InputAction.ActionView>>)(Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotView.ActionsProperty)).DeleteItems += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.DeleteItemsEventArgs<Lanlavik.PV.Core.Action.InputAction.ActionView>>(ActionsProperty_DeleteItems);
            ((Lanlavik.Windows.Data.PropertyDescription.ListPropertyDescriptor<Lanlavik.PV.Common.Fertilizing.FertiPlot, Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotView, Lanlavik.PV.Common.Action.Action, Lanlavik.PV.Core.Action.InputAction.ActionView, Lanlavik.Windows.Data.ListView<Lanlavik.PV.Core.Action.InputAction.ActionView>>)(Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotView.ActionsProperty)).DeleteRequestMessage += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.DeleteRequestMessageEventArgs<Lanlavik.PV.Core.Action.InputAction.ActionView>>(ActionsProperty_DeleteRequestMessage);
        }
        
        /// <summary>
        /// Runs whenever the effluent stock data-change notifier fires, whatever the change was,
        /// and reloads all effluent stock data rather than applying the change.
        /// </summary>
        private void EffluentStockNotified(object sender, Lanlavik.PV.Common.DataChangedNotifierEventArgs e) {
            // LoadEffluentStockData returns a business result, and passing it to
            // CheckBusinessResult lets any failure during the reload reach the base module's
            // reporting.
            base.CheckBusinessResult(LoadEffluentStockData());
        }
        
        /// <summary>
        /// Runs on every change to the current item selection, including adds, removes and resets,
        /// since the collection-changed arguments are not inspected.
        /// </summary>
        private void CurrentItems_SelectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            // The selected surface total is recomputed first, so that the right-type update that
            // follows runs against the current selection.
            ComputeTotalSurfaceSelected();
            // Refreshes which kind of advice calculation right applies to the new selection.
            UpdateCalculateCurrentAdviceRightType();
        }
        
        /// <summary>
        /// Handles a change to a decimal rainfall value on a plot's pluvio view. It recomputes
        /// first, then possibly marks the source as manual, so Compute runs the same way whether
        /// the user or the code changed the value.
        /// </summary>
        private void FertiPlotPluvioProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Fertilizing.FertiPlotPluvio, Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotPluvioView, System.Nullable<decimal>> e) {
            // Compute is called with no arguments, so it works from the module's current state
            // rather than from the changed value carried in e.
            Compute();
            // Passes the same sender and event arguments on, so the follow-up step sees which view
            // changed and what caused the change.
            UpdateDataSourceKindOn_FertiPlotPluvioProperty_Changed(sender, e);
        }
        
        /// <summary>
        /// Marks the edited rainfall row as hand-entered, but only when a user made the change.
        /// </summary>
        private void UpdateDataSourceKindOn_FertiPlotPluvioProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Fertilizing.FertiPlotPluvio, Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotPluvioView, System.Nullable<decimal>> e) {
            // Any trigger other than User, such as a value set by code while loading or computing,
            // leaves DataSourceKind as it was. Loaded or imported rainfall therefore keeps its
            // original source kind.
            if (e.PropertyChangeTrigger == Lanlavik.Windows.Data.PropertyDescription.PropertyChangeTrigger.User) {
                // The flag is set on e.EntityView, the view that raised the change, not on the
                // module's current item, so with several plots shown only the edited one is
                // marked.
                e.EntityView.DataSourceKind = Lanlavik.PV.Common.Fertilizing.PluvioDataSourceKind.Manual;
            }
        }
        
        /// <summary>
        /// After a save it checks the saved current plot and reruns the active diagnosis, stopping
        /// quietly at the first guard that fails. The guards are: the save failed, no current plot,
        /// no states or grouped input active, no crop id on the description, and crop not found in
        /// the lookup.
        /// </summary>
        private void Manager_AfterSaveExecuted(object sender, Lanlavik.Windows.Data.ExecutedEventArgs e) {
            // A failed save leaves nothing new to check, so the method returns without touching
            // business results or the diagnosis.
            if (!e.Success) {
                return;
            }
            // Only the current item's updated entity is checked, even if the save covered several
            // plots. A current item that is missing, has no updated entity, or whose entity is not
            // a FertiPlot makes the result null.
            Lanlavik.PV.Common.Fertilizing.FertiPlot fertiPlot = base.CurrentItems?.CurrentItem?.UpdatedEntity as Lanlavik.PV.Common.Fertilizing.FertiPlot;
            // Returning here means the post-save checks are skipped when no plot is selected,
            // rather than raising an error.
            if (fertiPlot == null) {
                return;
            }
            // Missing states are treated the same as an active GroupedInputState: both skip the
            // checks. In grouped input, one save can stand for many plots, so a per-plot check on
            // the current item alone would not cover them.
            if (base.States == null || base.States.IsActive(Lanlavik.PV.Common.CommonStates.GroupedInputState)) {
                return;
            }
            // The residue check runs first, and its result object is the one that the later checks
            // merge into.
            Lanlavik.Data.BusinessResult businessResult = FertilizingRule.CheckResidueValue(fertiPlot);
            // The coefficient check below needs the crop's fertilizing code, so a plot without a
            // description or without a crop id cannot be checked further.
            if (fertiPlot.FertiPlotDescription == null || !fertiPlot.FertiPlotDescription.CropId.HasValue) {
                return;
            }
            // Resolves the crop id to a lookup crop, which supplies the FertiCropCode used by the
            // coefficient check.
            Lanlavik.PV.Common.List.Crop.LookupCrop crop = LookupCropDataProvider.GetEntity(fertiPlot.FertiPlotDescription.CropId.Value);
            // An id with no matching lookup crop ends the method here, so the checks that follow
            // need a known crop.
            if (crop == null) {
                return;
            }
            // Merging the coefficient and PPF22 results into the residue result gathers all three
            // checks into one object, so they are reported together by a single
            // CheckBusinessResult call.
            businessResult.Merge(FertilizingRule.CheckCoeff16(fertiPlot, crop.FertiCropCode));
            businessResult.Merge(FertilizingRule.CheckPPF22(fertiPlot));
            // Reports the merged outcome of the residue, coefficient and PPF22 checks through the
            // base module.
            base.CheckBusinessResult(businessResult);
            // The diagnosis reruns only when every guard above has passed, and only after the
            // check results have been reported.
            RunCurrentDiagnosis();
        }
        
        /// <summary>
        /// Reruns whichever diagnosis is currently selected, marking the run as automatic so it can
        /// be told apart from a run the user starts.
        /// </summary>
        private void RunCurrentDiagnosis() {
            // DiagnosisKind.None means no diagnosis is selected, so there is nothing to rerun and
            // the call is skipped.
            if (CurrentDiagnosis != Lanlavik.PV.Engine.Diagnosis.DiagnosisKind.None) {
                RunDiagnosis(CurrentDiagnosis, DiagnosisLaunchSource.Automatic);
            }
        }
        
        /// <summary>
        /// Works out which map objects need refreshing, and does this twice with different rules
        /// for aspects and labels. The aspects are refreshed before the labels.
        /// </summary>
        private void RefreshMapAfterSave() {
            // Without a map engine there is no map to update, so both lists are skipped.
            if (MapEngine == null) {
                return;
            }
            // Label ids start from the added entities, with Guid.Empty excluded because an entity
            // with that id has no map object.
            System.Collections.Generic.List<System.Guid> labelMapObjectIds = new System.Collections.Generic.List<System.Guid>();
            labelMapObjectIds.AddRange(base.AddedEntities.Where(item => item.MapObjectId != System.Guid.Empty).Select(item => item.MapObjectId));
            // When any entity was modified, labels are refreshed for every current item, not only
            // the modified ones. For example, if A is added (map id g1), B is modified (g2), and
            // the current items are A, B and C (g1, g2, g3), the labels become g1, g2 and g3. If
            // nothing was modified, they stay g1.
            if (base.ModifiedEntities.Count != 0) {
                // Adding all current items can repeat the ids already taken from the added
                // entities, since an added item can also be current.
                labelMapObjectIds.AddRange(base.CurrentItems.Where(item => item.MapObjectId != System.Guid.Empty).Select(item => item.MapObjectId));
                // Removes those repeats, so that each map object gets one label refresh. Without
                // modified entities the list is left as built from the added entities alone.
                labelMapObjectIds = labelMapObjectIds.Distinct().ToList();
            }
            // Aspect ids are limited to the entities the save added or modified. In the example
            // above, with A added (g1) and B modified (g2), the aspects cover g1 and g2 only.
            System.Collections.Generic.List<System.Guid> aspectMapObjectIds = new System.Collections.Generic.List<System.Guid>();
            aspectMapObjectIds.AddRange(base.AddedEntities.Where(item => item.MapObjectId != System.Guid.Empty).Select(item => item.MapObjectId));
            // Like the label ids, the aspect ids skip Guid.Empty. The added and modified ids are
            // appended one after the other without removing repeats.
            aspectMapObjectIds.AddRange(base.ModifiedEntities.Where(item => item.MapObjectId != System.Guid.Empty).Select(item => item.MapObjectId));
            // Map aspects are refreshed before labels, using the narrower added-and-modified list.
            RefreshMapAspects(aspectMapObjectIds);
            // Labels are refreshed last, using the wider list that can include every current item.
            RefreshLabels(labelMapObjectIds);
        }
    }
}
