/*
 * Splits one saved action into two according to the user's plot selection. LoadData loads the
 * action by id and fails with a blocking violation when it is missing or hidden. It then loads
 * lookups and filter defaults into an embedded InputActionModule and exposes the action's plots as
 * CurrentEntity. Split builds two new actions, shows the first in a modal input form, adds the
 * second, deletes the original and saves, then records the new actions in NewActions. LoadData
 * must run before Split.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Action.SelectedPlot;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Core.Settings;

#pragma warning disable 0618

namespace Lanlavik.PV.Core.Action.Split
{
    public class SplitActionModule : UIItemModule<ActionSelectedPlots, ActionSelectedPlotsView>, IActionSelectedPlotsModule
    {
        /// <summary>
        /// Filled on the first read of PlotUnit and reused afterwards.
        /// </summary>
        private Common.List.Unit.LookupUnit _plotUnit;
        public Common.Action.Action OriginalAction { get; private set; }
        /// <summary>
        /// Accumulates the actions produced by successive splits; an entry that a later split
        /// breaks up is removed.
        /// </summary>
        public List<Common.Action.Action> NewActions { get; private set; }
        public InputActionModule ActionModule { get; private set; }
        /// <summary>
        /// Passed unchanged to ActionHelper.SplitAction, including when null.
        /// </summary>
        public ActionStatuses? AdvisedNewStatus { get; set; }

        /// <summary>
        /// The optional state is added to the embedded module's states, and the module's size check
        /// and diagnosis-on-adding are turned off.
        /// </summary>
        public SplitActionModule(State actionModuleState)
        {
            ActionModule = InstanceFor<InputActionModule>(InputActionModule.ModaleDescription);
            if (actionModuleState != null)
                ActionModule.States.Include(actionModuleState);
            ActionModule.CheckSize = false;
            ActionModule.RunDiagnosisOnAdding = false;
            NewActions = new List<Common.Action.Action>();
        }

        public LookupUnit PlotUnit
        {
            get
            {
                if (_plotUnit == null)
                    _plotUnit = ActionSelectedPlotsHelper.GetPlotUnit(this);
                return _plotUnit;
            }
        }

        public BusinessResult LoadData(Guid actionId, DefaultFilterSettings defaultFilter)
        {
            var actionFilter = new ActionFilter();
            actionFilter.WithDiagnosisInfo = true;

            var actions = ServiceProviderHelper<IInputActionService>.Instance.LoadActions(new List<Guid> { actionId }, LoadingLevel.Normal, InfoLevels, actionFilter, out var result);
            // A null IsVisible is read as 0, so an action with no visibility value counts as
            // hidden. Both this case and an empty load add a blocking violation to result before
            // it is checked.
            if (actions.Count == 0 || actions[0].ActionDescription.IsVisible.GetValueOrDefault() == 0)
                result.Violations.Add(BusinessErrorKindsPV.EntityRef.MultiUserPotentialError, BusinessViolationLevel.Blocking, "Core.Action.Message.ActionWeatherFKAction");
            if (!result.IsSuccess)
                return result;

            // Lookups must be loaded before the default filter below calls plotProvider.GetEntity
            // for each plot.
            InitializeLookups(actions);

            OriginalAction = actions[0];
            NewActions.Clear();

            ActionModule.ActionFilter = actionFilter;
            // Without a supplied filter, defaults come from the action: its harvest year, its farm
            // group, and the distinct farms of its plots. For example, three plots on two farms
            // give two FarmIds.
            if (defaultFilter == null)
            {
                var plotProvider = InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description);

                defaultFilter = new DefaultFilterSettings();
                defaultFilter.HarvestYearId = OriginalAction.ActionDescription.HarvestYearId;
                defaultFilter.FarmGroupIds = OriginalAction.ActionDescription.FarmGroupId.Yield().ToList();
                defaultFilter.FarmIds = OriginalAction.ActionPlots.Select(item => plotProvider.GetEntity(item.PlotId).FarmId).Distinct().ToList();
            }

            ActionModule.ActionFilter.DefaultFilterSettings = defaultFilter;
            ActionModule.IsFilterLoaded = true;

            ActionModule.InitializeActionLookups(new ActionCollection { OriginalAction }, result);
            // The lookup result goes to CheckBusinessResult; past the early return, the method
            // returns a new BusinessResult.
            CheckBusinessResult(result);
            CurrentEntity = ActionSelectedPlots.Create(OriginalAction);

            return new BusinessResult();
        }

        private void InitializeLookups(IReadOnlyCollection<Common.Action.Action> actions)
        {
            var res = ActionSelectedPlotsHelper.InitializeLookups(this, actions);
            CheckBusinessResult(res);
        }

        private static ActionInfoLevels InfoLevels => ActionInfoLevels.Default;

        public bool Split()
        {
            // Resets the embedded module with an empty collection, so only the new actions are
            // added to it.
            ActionModule.LoadData(InfoLevels, new ActionCollection(), null);
            var selectedIds = new HashSet<Guid>(CurrentItem.Plots.SelectedItems.Select(item => item.PlotId));
            var plotLists = new List<List<Guid>>();
            // Index 0 holds the selected plots and index 1 the rest, both in the order of
            // CurrentItem.Plots. For example, plots A, B, C with B selected give [B] and [A, C].
            plotLists.Add(CurrentItem.Plots.Select(item => item.PlotId).Where(id => selectedIds.Contains(id)).ToList());
            plotLists.Add(CurrentItem.Plots.Select(item => item.PlotId).Where(id => !selectedIds.Contains(id)).ToList());

            // The code below uses index 0 for the action edited in the form and index 1 for the
            // second action, so it expects at least two results.
            var newActions = ActionHelper.SplitAction(CurrentEntity.Action, plotLists, AdvisedNewStatus);

            var control = new InputActionDetailControl();
            control.DataContext = ActionModule.CurrentItems;
            control.Module = ActionModule;

            // CheckStartingDate is false only around AddEntity and is back on before the form is
            // shown.
            ActionModule.CheckStartingDate = false;
            ActionModule.CurrentItems.AddEntity(newActions[0]);

            ActionModule.CheckStartingDate = true;
            using (var form = new UIModalForm(ActionModule, control, ApplicationResources.Instance.GetString("Core.Action.InputActionForm.ModificationActionTitle")))
            {
                // On cancel, the first action is removed again and nothing has been saved yet, so
                // the original action is left as it was.
                if (form.ShowDialog() == DialogResult.Cancel)
                {
                    ActionModule.CurrentItems.RemoveCurrentItem();
                    return false;
                }
            }
            ActionModule.CheckStartingDate = false;
            // RunCropCycleEnd stays off while the second action is added, saved and the original
            // is deleted; it is turned back on only after the second save.
            ActionModule.RunCropCycleEnd = false;

            ActionModule.CurrentItems.AddEntity(newActions[1]);
            ActionModule.CheckStartingDate = true;
            Manager.SaveExecutedDefault(this);

            // The original action is reloaded into the module so that RemoveCurrentItem deletes
            // it, and the next save persists that deletion.
            ActionModule.LoadData(InfoLevels, new ActionCollection { CurrentEntity.Action }, null);
            ActionModule.CurrentItems.RemoveCurrentItem();
            Manager.SaveExecutedDefault(this);
            ActionModule.RunCropCycleEnd = true;

            // If the action just split came from an earlier split, its two parts replace it in
            // NewActions.
            var existingActionIndex = NewActions.FindIndex(item => item.Id == CurrentEntity.Action.Id);
            if (existingActionIndex != -1)
                NewActions.RemoveAt(existingActionIndex);
            NewActions.AddRange(newActions);

            // The second action, holding the unselected plots, becomes the current entity, so a
            // further Split works on those plots.
            CurrentEntity = ActionSelectedPlots.Create(newActions[1]);
            return true;
        }
    }
}
