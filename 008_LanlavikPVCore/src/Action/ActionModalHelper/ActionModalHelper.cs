/*
 * Runs a modal dialog for entering or editing an action that belongs to a support entity of a host
 * module, then brings the host module up to date. Execute sets the order. InternalPrepareData
 * first asks the host's manager to save pending work. If that is allowed, it builds and configures
 * a new InputActionModule from ActionModalParameter and hands it to the subclass's PrepareData.
 * ShowModal then displays the dialog. Unless the user cancelled with nothing stored,
 * InternalPostTreatement copies missing lookup entries into the host module and runs the
 * subclass's PostTreatement. The protected Add/Update/DeleteSupportAction helpers let subclasses
 * mirror dialog results onto entity views.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Host;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Core.Action.ActionModalHelper
{
    /// <summary>
    /// Base for dialog helpers tied to one host module type; each subclass supplies PrepareData to
    /// fill the dialog module and PostTreatement to apply results, while this class keeps the call
    /// order and dialog setup.
    /// </summary>
    public abstract class ActionModalHelper<TModule, TEntity, TEntityView>
        where TModule : PVModule<TEntity, TEntityView>
        where TEntity : class
        where TEntityView : EntityViewBase<TEntity>, IActionSupportInfo
    {
        private List<Guid> _originalSupportIds;
        private List<Guid> _addedSupportIds;
        private List<Guid> _keptSupportIds;
        private List<Guid> _deletedSupportIds;
        /// <summary>
        /// Set in ShowModal to a clone of the current action taken before the dialog opens, so it
        /// keeps the pre-edit values while the dialog changes the live action.
        /// </summary>
        private Lanlavik.PV.Common.Action.Action _oldAction;
        private InputActionModule _inputActionModule;
        private ActionModalParameter _actionModalParameter;

        /// <summary>
        /// The getter creates an empty list on first read, or after null was assigned, so readers
        /// never receive null; the three public id lists below follow the same rule.
        /// </summary>
        protected List<Guid> OriginalSupportIds
        {
            get
            {
                if (this._originalSupportIds == null)
                {
                    this._originalSupportIds = new();
                }
                return this._originalSupportIds;
            }
            set { this._originalSupportIds = value; }
        }

        public List<Guid> AddedSupportIds
        {
            get
            {
                if (this._addedSupportIds == null)
                {
                    this._addedSupportIds = new();
                }
                return this._addedSupportIds;
            }
            protected set { this._addedSupportIds = value; }
        }

        public List<Guid> KeptSupportIds
        {
            get
            {
                if (this._keptSupportIds == null)
                {
                    this._keptSupportIds = new();
                }
                return this._keptSupportIds;
            }
            protected set { this._keptSupportIds = value; }
        }

        public List<Guid> DeletedSupportIds
        {
            get
            {
                if (this._deletedSupportIds == null)
                {
                    this._deletedSupportIds = new();
                }
                return this._deletedSupportIds;
            }
            protected set { this._deletedSupportIds = value; }
        }

        public Lanlavik.PV.Common.Action.Action OldAction
        {
            get => this._oldAction;
            protected set => this._oldAction = value;
        }

        protected InputActionModule InputActionModule
        {
            get => this._inputActionModule;
            set => this._inputActionModule = value;
        }

        public ActionModalParameter ActionModalParameter
        {
            get => this._actionModalParameter;
            set => this._actionModalParameter = value;
        }

        /// <summary>
        /// Chooses the duplicate button in ShowModal: 0 gives the plain duplicate label, while any
        /// other value gives the re-duplicate label and appends the count to the form title, so a
        /// title "Action" with a count of 2 becomes "Action (2)".
        /// </summary>
        public Int32 DuplicationCount { get; set; }

        /// <summary>
        /// Returns the dialog's InputActionModule. When the host manager refuses the save, no
        /// dialog is shown, dialogResult is None and no post-treatment runs.
        /// </summary>
        public InputActionModule Execute(TModule tModule, out DialogResult dialogResult)
        {
            if (this.InternalPrepareData(tModule))
            {
                dialogResult = this.ShowModal(tModule);
                // Post-treatment runs on any non-Cancel result, and also on Cancel when the action
                // was already written (IsActionAddedOrModifiedInBDD), so the host module still
                // picks up a stored action the user backed out of.
                if (dialogResult != DialogResult.Cancel || this.InputActionModule.IsActionAddedOrModifiedInBDD)
                {
                    this.InternalPostTreatement(tModule);
                }
            }
            else
            {
                dialogResult = DialogResult.None;
            }

            return this.InputActionModule;
        }

        /// <summary>
        /// Called after InternalPrepareData has created and configured a new InputActionModule; the
        /// returned instance replaces that property, so an implementation may fill and return the
        /// same module.
        /// </summary>
        protected abstract InputActionModule PrepareData(TModule tModule);

        /// <summary>
        /// Called last, after the lookup caches of the host module have been refreshed from the
        /// dialog's module and the wait status has been shown.
        /// </summary>
        protected abstract void PostTreatement(TModule tModule);

        protected void AddSupportAction(TEntityView supportView, Lanlavik.PV.Common.Action.Action action)
        {
            // The support view receives a clone, so later edits to the action passed in do not
            // reach the entity added here.
            var copyAction = action.Clone();

            supportView.BeginEdit();
            supportView.Actions.AddEntity(copyAction);
            supportView.EndEdit();
        }

        protected void UpdateSupportAction(TEntityView supportView, Lanlavik.PV.Common.Action.Action action)
        {
            var copyAction = action.Clone();

            // The match is by action Id; when no action on the support view has that Id, nothing
            // changes.
            var actionView = supportView.Actions.FirstOrDefault(item => item.Id.IsEqual(copyAction.Id));

            if (actionView is not null)
            {
                // For the user choice behaviour, we don't want to make it dirty or pending changes
                actionView.SetValueWithoutEdit(ActionView.ActionDescriptionProperty, copyAction.ActionDescription);
                actionView.SetValueWithoutEdit(ActionView.ActionPlotsProperty, copyAction.ActionPlots);
                actionView.SetValueWithoutEdit(ActionView.ActionSuppliesProperty, copyAction.ActionSupplies);
                actionView.SetValueWithoutEdit(ActionView.ActionHarvestsProperty, copyAction.ActionHarvests);
                actionView.SetValueWithoutEdit(ActionView.ActionThirdsProperty, copyAction.ActionThirds);
                actionView.SetValueWithoutEdit(ActionView.ActionEquipmentsProperty, copyAction.ActionEquipments);
                // Values set without edit are assigned outside the usual edit cycle, so the
                // collection view is refreshed explicitly to show them.
                supportView.Actions.Refresh();
            }
        }

        protected void DeleteSupportAction(TEntityView supportView, Guid actionId)
        {
            // Finds the underlying entity through the Actions view by Id; the removal is then made
            // on EntityActions, which that view is refreshed from.
            var action = supportView.Actions.Where(item => item.Id.IsEqual(actionId)).Select(item => item.Entity).FirstOrDefault();

            // Skips the removal when no action matches or the matched entity has a null or empty
            // Id.
            if (action is not null && !action.Id.IsNullOrEmpty())
            {
                supportView.EntityActions.Remove(action);
                supportView.Actions.Refresh();
            }
        }

        /// <summary>
        /// Only the dialog's current action is considered; with no module, no item list or no
        /// current item nothing is copied. Operations are handled first, then equipments, thirds
        /// and supplies.
        /// </summary>
        private void CacheRefresh(TModule tModule)
        {
            var actionView = this.InputActionModule?.CurrentItems?.CurrentItem;
            if (actionView is not null)
            {
                this.CacheOperationRefresh(tModule, actionView);
                this.CacheEquipmentRefresh(tModule, actionView);
                this.CacheThirdRefresh(tModule, actionView);
                this.CacheSupplyRefresh(tModule, actionView);
            }
        }

        /// <summary>
        /// For each equipment line, the host provider is checked by ProdFactId first. Only a miss
        /// falls back to the dialog module's provider, and a hit there is added to the host
        /// provider. An id unknown to both providers stays unresolved.
        /// </summary>
        private void CacheEquipmentRefresh(TModule tModule, ActionView actionView)
        {
            if (actionView.ActionEquipments is not null && actionView.ActionEquipments.Any())
            {
                foreach (ActionEquipmentView equipmentView in actionView.ActionEquipments)
                {
                    LookupEquipment? equipment = tModule.InstanceFor<LookupEquipmentDataProvider>().GetEntity(equipmentView.ProdFactId);
                    if (equipment is null)
                    {
                        equipment = this.InputActionModule.InstanceFor<LookupEquipmentDataProvider>().GetEntity(equipmentView.ProdFactId);
                        if (equipment is not null)
                        {
                            tModule.InstanceFor<LookupEquipmentDataProvider>().AddEntity(equipment);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same lookup-then-copy pattern as equipments, applied to third lines by ProdFactId.
        /// </summary>
        private void CacheThirdRefresh(TModule tModule, ActionView actionView)
        {
            if (actionView.ActionThirds is not null && actionView.ActionThirds.Any())
            {
                foreach (ActionThirdView thirdView in actionView.ActionThirds)
                {
                    LookupThird? third = tModule.InstanceFor<LookupThirdDataProvider>().GetEntity(thirdView.ProdFactId);
                    if (third is null)
                    {
                        third = this.InputActionModule.InstanceFor<LookupThirdDataProvider>().GetEntity(thirdView.ProdFactId);
                        if (third is not null)
                        {
                            tModule.InstanceFor<LookupThirdDataProvider>().AddEntity(third);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same lookup-then-copy pattern, applied to supply lines by ProdFactId.
        /// </summary>
        private void CacheSupplyRefresh(TModule tModule, ActionView actionView)
        {
            if (actionView.ActionSupplies is not null && actionView.ActionSupplies.Any())
            {
                foreach (ActionSupplyView? supplyView in actionView.ActionSupplies)
                {
                    LookupSupply? supply = tModule.InstanceFor<LookupSupplyDataProvider>().GetEntity(supplyView.ProdFactId);
                    if (supply is null)
                    {
                        supply = this.InputActionModule.InstanceFor<LookupSupplyDataProvider>().GetEntity(supplyView.ProdFactId);
                        if (supply is not null)
                        {
                            tModule.InstanceFor<LookupSupplyDataProvider>().AddEntity(supply);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A single lookup keyed by the current action's OperationId; ActionDescription is read
        /// without a null check, so the current action is expected to have one.
        /// </summary>
        private void CacheOperationRefresh(TModule tModule, ActionView actionView)
        {
            LookupOperation? operation = tModule.InstanceFor<LookupOperationDataProvider>().GetEntity(actionView.ActionDescription.OperationId);
            if (operation is null)
            {
                operation = this.InputActionModule.InstanceFor<LookupOperationDataProvider>().GetEntity(actionView.ActionDescription.OperationId);
                if (operation is not null)
                {
                    tModule.InstanceFor<LookupOperationDataProvider>().AddEntity(operation);
                }
            }
        }

        /// <summary>
        /// Gives the latest StartingDate among all actions of all host items, but only when the
        /// user setting asks for the last action date; otherwise, or when no action has a date, the
        /// result is null.
        /// </summary>
        protected DateTime? SearchLastInputActionDate(TModule tModule)
        {
            DateTime? lastActionDate = null;

            if (SettingsManager.GetSettings<ActionSettings>().ActionUserSettings.DefaultStartingDate == DefaulStartingDate.LastActionDate
                && tModule.CurrentItems is not null)
            {
                foreach (var entity in tModule.CurrentItems)
                {
                    if (entity.EntityActions is not null)
                    {
                        foreach (var action in entity.EntityActions)
                        {
                            if (action.ActionDescription is not null && action.ActionDescription.StartingDate.HasValue)
                            {
                                // Dates not later than the best so far are skipped, so among equal
                                // dates the first one found is kept. For example, starting dates
                                // T, T+7 days and T+2 days give T+7 days.
                                if (lastActionDate.HasValue && DateTime.Compare(action.ActionDescription.StartingDate.Value, lastActionDate.Value) <= 0)
                                {
                                    continue;
                                }

                                lastActionDate = action.ActionDescription.StartingDate;
                            }
                        }
                    }
                }
            }

            return lastActionDate;
        }

        protected virtual DialogResult ShowModal(TModule tModule)
        {
            // With no actions in the dialog module, no form is shown and None is returned.
            if (this.InputActionModule.CurrentItems.Any())
            {
                // Diagnosis parameters are passed on only when the host is a plot or fertilizing
                // input module, and only when the caller supplied them.
                if (tModule is InputPlotModule || tModule is InputFertiModule)
                {
                    if (this.ActionModalParameter.DiagnosisParameters is not null)
                    {
                        this.InputActionModule.DiagnosisParameters = this.ActionModalParameter.DiagnosisParameters;
                    }
                }

                // A current item is required below, both for the OldAction clone and for the
                // detail control bound to CurrentItems, so the first item is selected if none is.
                if (this.InputActionModule.CurrentItems.CurrentItem is null)
                {
                    this.InputActionModule.CurrentItems.MoveCurrentToFirst();
                }

                var inputActionDetailControl = new InputActionDetailControl
                {
                    DataContext = this.InputActionModule.CurrentItems,
                    Module = this.InputActionModule,
                };

                this.OldAction = this.InputActionModule.CurrentItems.CurrentItem.Entity.Clone();

                // The requested tab is passed as the enum's integer value, so the enum order has
                // to match the tab order of the detail control.
                this.InputActionModule.CurrentTabControlIndex = (int)this.ActionModalParameter.ActionTabItem;

                DialogButtonDescription? duplicateButtonDescription = null;

                // A duplicate button is offered only when all of these hold: the user has edition
                // rights on the action detail, there is no advice or it is not closed, the action
                // is either opened from the fertilizing plot state or not advised, and the user
                // may add actions.
                if (this.InputActionModule.ActionDetailRightType == RightType.Edition
                    && (this.ActionModalParameter.Advice is null || this.ActionModalParameter.Advice.IsClosed == 0) 
                    && (this.ActionModalParameter.State == CommonStates.OpenFromFertiPlot || !this.InputActionModule.IsCurrentActionAdvised))
                {
                    if (this.InputActionModule.CanUserAddAction)
                    {
                        if (this.DuplicationCount == 0)
                        {
                            duplicateButtonDescription = new DialogButtonDescription
                            {
                                Button = DialogHostFlags.CustomAccept,
                                Content = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.DuplicateActionLabel"),
                                IsCancel = false,
                                IsDefault = false,
                                WindowDialogResult = true,
                                Icon = Progiciel.Windows.Application.Current.FindResource("IconeDupliquer") as System.Windows.Media.ImageSource
                            };
                        }
                        else
                        {
                            duplicateButtonDescription = new DialogButtonDescription
                            {
                                Button = DialogHostFlags.CustomAccept,
                                Content = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.ReDuplicateActionLabel"),
                                IsCancel = false,
                                IsDefault = false,
                                WindowDialogResult = true,
                                Icon = Progiciel.Windows.Application.Current.FindResource("IconeDupliquer") as System.Windows.Media.ImageSource
                            };

                            // The title is changed on the shared ActionModalParameter itself, not
                            // on a copy made for this form.
                            this.ActionModalParameter.ActionFormTitle = string.Format
                            (
                                CultureInfo.CurrentCulture,
                                "{0} ({1})",
                                this.ActionModalParameter.ActionFormTitle,
                                this.DuplicationCount.ToString(CultureInfo.InvariantCulture)
                            );
                        }
                    }
                }

                // When the conditions above fail, duplicateButtonDescription stays null and is
                // passed that way; the form is disposed as soon as ShowDialog returns.
                using (var form = new UIModalForm(this.InputActionModule, inputActionDetailControl, this.ActionModalParameter.ActionFormTitle, acceptItem: true, duplicateButtonDescription))
                {
                    return form.ShowDialog(cancelItem: false);
                }
            }

            return DialogResult.None;
        }

        private bool InternalPrepareData(TModule tModule)
        {
            // The host manager's save decides whether the dialog may open at all; when it returns
            // false, no InputActionModule is built and Execute reports None.
            var changeModuleAllowed = tModule.Manager.SaveExecutedDefault(tModule);
            if (changeModuleAllowed)
            {
                this.InputActionModule = new InputActionModule();
                // OnInitialized runs before the filter, states and advice are assigned, so the
                // values set afterwards are the ones PrepareData sees.
                this.InputActionModule.OnInitialized();
                this.InputActionModule.ActionFilter = new ActionFilter();
                this.InputActionModule.ActionFilter.DefaultFilterSettings = this.ActionModalParameter.DefaultFilterSettings;
                this.InputActionModule.States.Include(this.ActionModalParameter.State);
                this.InputActionModule.Advice = this.ActionModalParameter.Advice;

                // The subclass's return value replaces the module configured just above.
                this.InputActionModule = this.PrepareData(tModule);
            }

            return changeModuleAllowed;
        }

        private void InternalPostTreatement(TModule tModule)
        {
            // The wait status is shown before the cache copy and the subclass work; it is not
            // hidden anywhere in this class.
            Wait.ShowWaitStatus();
            this.CacheRefresh(tModule);

            this.PostTreatement(tModule);
        }
    }
}
