using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Diagnosis;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Controls;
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
        /// Occurs when an action is added (the form then opens the detail pane for full entry).
        /// </summary>
        public event EventHandler<AddActionEventArgs> AddAction;

        private void OnAddAction()
        {
            AddAction?.Invoke(this, new AddActionEventArgs());
        }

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

        /// <summary>
        /// Checks the rows of the tab the user leaves on the current action (its plots, harvests, equipments,
        /// contractors or supplies), keeping their violations for display; false keeps the user on the tab.
        /// </summary>
        public bool ActionTabsValidation(ActionInfoLevels infoLevel)
        {
            ActionView actionView = CurrentItems.CurrentItem;
            if (actionView == null)
            {
                return true;
            }
            CultureInfo culture = CultureInfo.CurrentCulture;
            if (infoLevel == ActionInfoLevels.Plots)
            {
                return actionView.ActionPlots == null || actionView.ActionPlots.Validate(culture);
            }
            if (infoLevel == ActionInfoLevels.Harvests)
            {
                return actionView.ActionHarvests == null || actionView.ActionHarvests.Validate(culture);
            }
            if (infoLevel == ActionInfoLevels.Equipment)
            {
                return actionView.ActionEquipments == null || actionView.ActionEquipments.Validate(culture);
            }
            if (infoLevel == ActionInfoLevels.Third)
            {
                return actionView.ActionThirds == null || actionView.ActionThirds.Validate(culture);
            }
            if (infoLevel == ActionInfoLevels.Supply)
            {
                return actionView.ActionSupplies == null || actionView.ActionSupplies.Validate(culture);
            }
            return true;
        }

        /// <summary>
        /// Gets or sets the helper that opens links (the specification diagnosis pages) in the user's browser.
        /// </summary>
        public IProcessHelper ProcessHelper
        {
            get { return _processHelper ?? (_processHelper = new ProcessHelper()); }
            set { _processHelper = value; }
        }

        /// <summary>
        /// The media types of the files an action may hold (the kinds its open-file dialog offers); another kind is
        /// sent as plain bytes.
        /// </summary>
        private static readonly Dictionary<string, string> DocumentMimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".bmp", "image/bmp" },
            { ".csv", "text/csv" },
            { ".doc", "application/msword" },
            { ".docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { ".jpeg", "image/jpeg" },
            { ".jpg", "image/jpeg" },
            { ".odp", "application/vnd.oasis.opendocument.presentation" },
            { ".ods", "application/vnd.oasis.opendocument.spreadsheet" },
            { ".odt", "application/vnd.oasis.opendocument.text" },
            { ".pdf", "application/pdf" },
            { ".png", "image/png" },
            { ".ppt", "application/vnd.ms-powerpoint" },
            { ".pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
            { ".txt", "text/plain" },
            { ".xls", "application/vnd.ms-excel" },
            { ".xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
        };

        /// <summary>
        /// The description of a document of the action sent to the document platform: its name, extension, media type
        /// and size (the platform names the stored file itself).
        /// </summary>
        private static PfdData BuildPfdData(ActionDocument document)
        {
            string extension = System.IO.Path.GetExtension(document.Name) ?? string.Empty;
            return new PfdData
            {
                DisplayName = document.Name,
                TechnicalName = string.Empty,
                Extension = extension,
                MimeType = DocumentMimeTypes.TryGetValue(extension, out string mimeType) ? mimeType : "application/octet-stream",
                SizeInByte = document.Size,
            };
        }

        #region Modal lookups of the action's products

        /// <summary>
        /// Makes the helper of a modal lookup of the kind given, chosen in several, opened on the keys given.
        /// </summary>
        private LookupHelper InitializeLookupHelper(string lookupKindId, List<Guid> selectedIds)
        {
            LookupHelper lookupHelper = LookupHelper.CreateHelper(this);
            lookupHelper.KindId = lookupKindId;
            lookupHelper.IsMultiSelection = true;
            lookupHelper.SelectedKeys = selectedIds;
            return lookupHelper;
        }

        /// <summary>
        /// Shows the modal lookup, then applies its choice to the products of the action as the supplies lookup does:
        /// a product chosen that the action lacks gets a row, a row whose product was dropped is removed.
        /// </summary>
        private void UpdateFromModal<TProdFact, TProdFactView, TSupportProdFact, TSupportProdFactView>(LookupHelper helper, ListView<TProdFactView> actionProdFacts, List<Guid> previousProdFactIds)
            where TProdFact : ActionProdFact<TSupportProdFact>
            where TProdFactView : ActionProdFactView<TProdFact, TProdFactView, TSupportProdFact, TSupportProdFactView>
            where TSupportProdFact : ActionSupportProdFact, new()
            where TSupportProdFactView : ActionSupportProdFactView<TSupportProdFact, TSupportProdFactView>
        {
            helper.Show();

            List<Guid> selectedProdFactIds = helper.SelectedKeys == null ? new List<Guid>() : helper.SelectedKeys.Cast<Guid>().ToList();
            if (previousProdFactIds.SequenceEqual(selectedProdFactIds))
            {
                return;
            }

            Hourglass.StartWait();
            try
            {
                foreach (Guid prodFactId in selectedProdFactIds.Except(previousProdFactIds))
                {
                    actionProdFacts.Add();
                    actionProdFacts.CurrentItem.ProdFactId = prodFactId;
                }
                if (actionProdFacts.CurrentItem != null)
                {
                    actionProdFacts.CurrentItem.EndEdit();
                }
            }
            finally
            {
                Hourglass.StopWait();
            }

            List<TProdFactView> removedProdFacts = actionProdFacts.Where(actionProdFact => !actionProdFact.IsAdding && !selectedProdFactIds.Contains(actionProdFact.ProdFactId)).ToList();
            foreach (TProdFactView removedProdFact in removedProdFacts)
            {
                actionProdFacts.Remove(removedProdFact);
            }
        }

        /// <summary>
        /// The plot groups offered are those of the current action's farm group, farms (the module's) and harvest year,
        /// as the plots of the groups chosen are then looked up.
        /// </summary>
        private void InitializeLookupPlotsGroup_Selector(object sender, InitializeLookupModuleEventArgs<LookupPlotsGroupParameters> e)
        {
            if (CurrentItems.CurrentItem?.ActionDescription == null)
            {
                return;
            }
            e.Params.FarmGroupId = CurrentItems.CurrentItem.ActionDescription.FarmGroupId;
            e.Params.HarvestYearIds = new List<Guid> { CurrentItems.CurrentItem.ActionDescription.HarvestYearId };
            e.Params.FarmIds = ActionFilter.DefaultFilterSettings.FarmIds;
        }

        #endregion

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

        /// <summary>
        /// Loads the detail of an action with no support selected before (a duplicated action); with
        /// <paramref name="chargeSpecificParcelles"/> the specifications of its plots are loaded too.
        /// </summary>
        /// <param name="actionView">The view to fill</param>
        /// <param name="actionInfoLevels">The parts of the action to load</param>
        /// <param name="chargeSpecificParcelles">Whether the plots' specifications are loaded</param>
        /// <param name="businessResult">The result of the service</param>
        public void LoadActionDetail(ActionView actionView, ActionInfoLevels actionInfoLevels, bool chargeSpecificParcelles, BusinessResult businessResult)
        {
            if (chargeSpecificParcelles)
            {
                actionInfoLevels |= ActionInfoLevels.Specifications;
            }

            LoadActionDetail(actionView, actionInfoLevels, null, businessResult);
        }
    }
}
