using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Diagnosis;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// The members of the action module that its other parts, its modal helpers and its form use and that no part
    /// declares: the diagnosis parameters of the screen the module was opened from, the stored-action flag, the
    /// time line's first date, the post-treatment test of the actions diagnosed, the specification diagnosis
    /// commands, and the can-execute handlers of the commands that the static constructor registers without a
    /// condition.
    /// </summary>
    public partial class InputActionModule
    {
        /// <summary>
        /// Gets or sets the diagnosis parameters of the screen the module was opened from (set by the action modal
        /// helpers); null when the module was opened on its own.
        /// </summary>
        public DiagnosisParameters DiagnosisParameters { get; set; }

        /// <summary>
        /// Gets or sets whether an action was added or modified in the database by this module (set by the save
        /// once the action is stored without a warning), so that a cancelled dialog still refreshes its caller.
        /// </summary>
        public bool IsActionAddedOrModifiedInBDD { get; set; }

        /// <summary>
        /// Gets or sets a value indicating TimeLineMinDate.
        /// </summary>
        public DateTime? TimeLineMinDate
        {
            get
            {
                return GetValue(TimeLineMinDateProperty);
            }
            set
            {
                SetValue(TimeLineMinDateProperty, value);
            }
        }

        /// <summary>
        /// Tells whether every one of the actions has a post-treatment operation (as <see cref="ActionView.IsPostTreatment"/>
        /// tells for one action).
        /// </summary>
        private bool IsAllPostTreatment(IEnumerable<Common.Action.Action> actions)
        {
            return actions.All(action =>
            {
                Guid? operationId = action.ActionDescription?.OperationId;
                if (GuidHelper.IsNullOrEmpty(operationId))
                {
                    return false;
                }
                LookupOperation lookupOperation = LookupOperationDataProviderDescription.GetEntity(operationId.Value);
                return lookupOperation != null && lookupOperation.IsPostTreatment;
            });
        }

        /// <summary>
        /// The actions of the save under way as other screens are told of them (added, updated, deleted; the updating
        /// ones are those still in edit), taken before anything is written; the screens reload their action and
        /// fertilization information when any action changed.
        /// </summary>
        private ActionDataChangedNotifierEventArgs GetActionDataChangedEventArgs()
        {
            List<Common.Action.Action> added = AddedEntities.ToList();
            List<Common.Action.Action> updated = ModifiedEntities.ToList();
            List<Common.Action.Action> deleted = DeletedEntities.ToList();
            List<Common.Action.Action> updating = CurrentItems.Where(actionView => actionView.IsModifying).Select(actionView => actionView.Entity).ToList();
            bool anyChange = added.Count > 0 || updated.Count > 0 || deleted.Count > 0;
            return new ActionDataChangedNotifierEventArgs(added, updated, deleted, updating, anyChange, anyChange);
        }

        public ViewCommand SpecificationDiagnosisAlertCommand
        {
            get
            {
                return GetValue<ViewCommand>(SpecificationDiagnosisAlertCommandProperty);
            }
        }

        public ViewCommand ReLaunchSpecificationDiagnosisAlertCommand
        {
            get
            {
                return GetValue<ViewCommand>(ReLaunchSpecificationDiagnosisAlertCommandProperty);
            }
        }

        /// <summary>
        /// Opens the specification diagnosis result of the current plot of the current action, under the same
        /// conditions that raised its warning (a known specification code and a link).
        /// </summary>
        private static void SpecificationDiagnosisAlertCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputActionModule> e)
        {
            ActionPlotView actionPlotView = e.EntityView.CurrentItems.CurrentItem?.ActionPlots?.CurrentItem;
            List<SpecificationDiagnosisManagerResultUrl> results = actionPlotView?.Entity.SpecificationDiagnosisResults;
            SpecificationDiagnosisManagerResultUrl result = results?.FirstOrDefault(x => x.IsSpecificationCodeKnown && !string.IsNullOrEmpty(x.Url));
            if (result != null)
            {
                e.EntityView.ProcessHelper.Start(result.Url);
            }
        }

        /// <summary>
        /// Runs the specification diagnosis of the current action again and shows its messages.
        /// </summary>
        private static void ReLaunchSpecificationDiagnosisAlertCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputActionModule> e)
        {
            if (e.EntityView.CurrentItems.CurrentItem != null)
            {
                e.EntityView.CheckBusinessResult(e.EntityView.LaunchSpecificationDiagnosis());
            }
        }

        #region Can-execute handlers of the commands registered without a condition

        // The static constructor registers these commands with their execute handler alone, and its registration is
        // the one in force: they can run whenever they are shown (CanExecute stays as the arguments give it).

        private static void ShowTargetLookupCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputActionModule> e)
        {
        }

        private static void ShowPlotLookupCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputActionModule> e)
        {
        }

        private static void ShowPlotsGroupLookupCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputActionModule> e)
        {
        }

        private static void ShowEquipmentLookupCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputActionModule> e)
        {
        }

        private static void ShowFarmLaborLookupCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputActionModule> e)
        {
        }

        private static void ShowSuppliesLookupCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputActionModule> e)
        {
        }

        private static void ShowHarvestLookupCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputActionModule> e)
        {
        }

        private static void DiagnosisColumnCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputActionModule> e)
        {
        }

        private static void ActionTrackerDiagnosisColumnCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputActionModule> e)
        {
        }

        private static void FertiComputeCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputActionModule> e)
        {
        }

        private static void CloseCurrentDiagnosisCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputActionModule> e)
        {
        }

        private static void OpenInputActionFormCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputActionModule> e)
        {
        }

        private static void OpenInputActionTrackerFormCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputActionModule> e)
        {
        }

        private static void SpecificationDiagnosisAlertCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputActionModule> e)
        {
        }

        private static void ReLaunchSpecificationDiagnosisAlertCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputActionModule> e)
        {
        }

        private static void RefreshWorkedSurfaceCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputActionModule> e)
        {
        }

        private static void RefreshWorkedSurfaceGlobalCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputActionModule> e)
        {
        }

        #endregion
    }
}
