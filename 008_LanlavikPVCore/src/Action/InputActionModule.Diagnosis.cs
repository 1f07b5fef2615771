/*
 * Handles three areas of the input action module: importing Farmtrack data, getting Farmtrack
 * authentication, and syncing fertilizer equivalence coefficients with the action rules. Most of
 * the code runs and clears diagnoses over the module's current actions. RunDiagnosis picks the
 * diagnosis kinds from CurrentDiagnosisCategory and calls the diagnosis service, which writes its
 * result into _diagnosisBusinessResult. It then shows the diagnosis column and displays that
 * result. CloseCurrentDiagnosis undoes this: it resets the per-action HasWarning levels, the
 * per-action result dictionary, the supply diagnosis flag, the column right and the diagnosis
 * sort. The same fields and the items' HasWarning values are shared across these methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Farmtrack;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Export;
using Lanlavik.PV.Core.Farmtrack;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Import;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Action
{
    public partial class InputActionModule
    {
        #region Farmtrack

        /// <summary>
        /// Runs the import wizard's ImportManager for one fixed task id, with a selection filtered
        /// by the module's default filter. Returns true only when CheckBusinessResult passes and
        /// the import was not canceled.
        /// </summary>
        private bool ExecuteFarmTrackImport(string filePath)
        {
            var selectedFarms = new SelectionParameter
            {
                Filter = new FilterBase() { DefaultFilterSettings = this.DefaultFilter }
            };

            var formParamaters = new IEFormParameters
            {
                Selection = selectedFarms,
                LaunchMode = LaunchMode.File,
                FilePath = filePath,
                Concept = Common.Concept.Export,
            };

            var idPvTaskExportVisSilo = new Guid("48BA2B35-127B-4EEA-81E1-D4AC292288EF");
            var importManager = new ImportManager(true, selectedFarms.Filter.DefaultFilterSettings);
            // The wizard form gets the import manager's visual communication through its
            // parameters, so both use the same object.
            formParamaters.VisualCommunication = importManager.ImportVisualCommunication;
            var wizardImportFormProxy = Windows.UIFormProxy<WizardImportFormProxy>.Instance.GetInstance() as UIFormBase;
            wizardImportFormProxy.SetParam(formParamaters);

            var businessResult = new BusinessResult();
            importManager.Execute(new TaskPVInstance() { TaskPV = new TaskPV() { Id = idPvTaskExportVisSilo } }, null, businessResult);
            // IsCanceled is read only after Execute has returned, so it reflects how the whole
            // import run ended.
            var isCanceled = importManager.IsCanceled;
            return CheckBusinessResult(businessResult) && !isCanceled;
        }

        /// <summary>
        /// Loads the farm and harvest year settings and keeps the stored token if FarmtrackHelper
        /// accepts it. Otherwise it asks the user for a token, logs in with it, and saves the token
        /// and the resource id. result.Value is set only when one of these paths succeeds, so
        /// callers must check Value as well as the merged violations.
        /// </summary>
        private static BusinessResult<FarmtrackSettings> FarmtrackAuth(Guid farmId, Guid harvestYearId)
        {
            var result = new BusinessResult<FarmtrackSettings>();
            var businessResult = ServiceProviderHelper<IFarmtrackService>.Instance.LoadSettings(farmId, harvestYearId);
            result.Merge(businessResult);

            if (businessResult.IsSuccess)
            {
                
                /// verify token if already linked
                if (FarmtrackHelper.CheckToken(businessResult.Value.Token))
                {
                    result.Value = businessResult.Value;
                }
                /// token not valid or not linked show user form if not already linked
                else
                {
                    // A null or empty token, for example when the dialog is closed without input,
                    // leaves result.Value unset.
                    var token = ShowFarmtrackUserForm();
                    /// if not empty try to login with token
                    if (!string.IsNullOrEmpty(token))
                    {
                        var data = FarmtrackHelper.LoadTokenLogin(token);
                        ///if ok save token in settings
                        if (data != null)
                        {
                            // The loaded settings object itself is updated with the token and
                            // resource id before it is saved.
                            businessResult.Value.Token = token;
                            businessResult.Value.ResourceId = data.User.ResourceId;
                            businessResult.Merge(ServiceProviderHelper<IFarmtrackService>.Instance.SaveSettings(businessResult.Value, false));
                            if (businessResult.IsSuccess)
                            {
                                result.Value = businessResult.Value;
                            }
                        }
                    }
                }
            }

            return result;
        }

        private static string ShowFarmtrackUserForm()
        {

            // The form is shown modally, and Token is read only after the dialog has closed.
            var inputFarmtrackUserForm = Windows.UIFormProxy<Farmtrack.InputFarmtrackUserFormProxy>.Instance.GetInstance() as Farmtrack.InputFarmtrackUserForm;
            inputFarmtrackUserForm.ShowDialog();

            return inputFarmtrackUserForm.Token;
        }

        #endregion

        #region FertiCompute

        public event EventHandler<FertilizerCoeffEventArgs> ShowFertilizerCoeffModale;

        /// <summary>
        /// Raises the event and does nothing when there are no subscribers. Once the handlers set
        /// ValidatedProcess, it takes the current item's supply whose ActionId matches e.Action.Id
        /// and compares each prod fact's coefficient per fertilizer element with the rule value.
        /// The rule value is computed from the matching supply in e.Action.ActionSupplies[0]. Only
        /// values that differ are rewritten: a stored 0.5 against a rule value of 0.7 becomes 0.7
        /// and the ferti properties are updated, while 0.7 against 0.7, or null against null, is
        /// left untouched.
        /// </summary>
        protected void OnShowFertilizerCoeffModale(object sender, FertilizerCoeffEventArgs e)
        {
            if (ShowFertilizerCoeffModale != null)
            {
                ShowFertilizerCoeffModale(sender, e);
                if (e.ValidatedProcess)
                {
                    IEnumerable<FertiElements> fertiElements = FertilizingHelper.GetAllFertiElements();
                    // First throws if no supply matches the action id. ToList iterates a snapshot
                    // of the prod facts while they are being edited.
                    foreach (ActionSupportSupplyView actionSupportProdFact in this.CurrentItems.CurrentItem.ActionSupplies.First(a => a.ActionId == e.Action.Id).ActionSupportProdFacts.ToList())
                    {
                        // Pairs each view-side prod fact with the entity-side one by
                        // ActionSupportProdFactId; First throws if the entity has no match.
                        ActionSupportSupply actionSupportSupply = (e.Action.ActionSupplies[0] as ActionSupply).ActionSupportProdFacts.First(ass => ass.ActionSupportProdFactId == actionSupportProdFact.ActionSupportProdFactId);
                        foreach (FertiElements element in fertiElements)
                        {
                            decimal? fertiCoeff = actionSupportProdFact.GetFertilizerEquivalenceCoeff(element);
                            decimal? fertiCoeffRules = ActionRule.GetFertilizerEquivalenceCoeff(element, actionSupportSupply);
                            if (fertiCoeff != fertiCoeffRules)
                            {
                                actionSupportProdFact.BeginEdit();
                                actionSupportProdFact.SetFertilizerEquivalenceCoeff(element,
                                    ActionRule.GetFertilizerEquivalenceCoeff(element, actionSupportSupply));
                                actionSupportProdFact.UpdateFertiProperties(element);
                            }
                        }
                    }
                }
            }
        }

        public ViewCommand FertiComputeCommand
        {
            get { return GetValue(FertiComputeCommandProperty); }
        }

        /// <summary>
        /// Recomputes the fertilizer values of the current item of the module that received the
        /// command.
        /// </summary>
        private static void FertiComputeCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputActionModule> e)
        {
            e.EntityView.CurrentItems.CurrentItem.UpdateFertiCompute();
        }

        #endregion

        #region Properties

        public Lanlavik.PV.Engine.Diagnosis.DiagnosisCategory CurrentDiagnosisCategory { get; set; }

        /// <summary>
        /// Gets or sets the current DiagnosisContext (default is <see cref="DiagnosisContext.ActionPlanning"/>).
        /// </summary>
        public Lanlavik.PV.Engine.Diagnosis.DiagnosisContext CurrentDiagnosisContext
        {
            // A stored None is replaced by ActionPlanning on read and written back, so setting
            // None yields ActionPlanning on the next get.
            get
            {
                if (this._currentDiagnosisContext == DiagnosisContext.None)
                    this._currentDiagnosisContext = DiagnosisContext.ActionPlanning;
                return this._currentDiagnosisContext;
            }
            set { this._currentDiagnosisContext = value; }
        }

        /// <summary>
        /// Gets or sets the RightType of the diagnosis column
        /// </summary>
        public RightType DisplayDiagnosisColumn
        {
            get { return _displayDiagnosisColumn; }
            set { _displayDiagnosisColumn = value; }
        }

        /// <summary>
        /// Gets or sets the RightType of the supply diagnosis column
        /// </summary>
        public RightType DisplaySupplyDiagnosisColumn { get; set; }

        #endregion

        #region Commands

        private static void CloseCurrentDiagnosisExecute(object sender, ViewCommandExecutedEventArgs<InputActionModule> e)
        {
            e.EntityView.CloseCurrentDiagnosis();
        }

        /// <summary>
        /// Sorting is re-added only when the current items are not being edited.
        /// </summary>
        private void CloseCurrentDiagnosis()
        {
            this.CloseCurrentDiagnosis(!this.CurrentItems.IsEditing);
        }

        /// <summary>
        /// The steps run in this order: hide the summary, drop the supply flag and the per-action
        /// results, reset warnings, clear the result and hide the column, turn off the diagnosis
        /// sort. AddSort runs only after SortByDiagnosisColumn has already been reset.
        /// </summary>
        private void CloseCurrentDiagnosis(bool addSort)
        {
            this.DiagSummary.Hide();
            _isSupplyDiagnosisActive = false;
            _dicDiagnosisBrByAction = null;
            this.ClearDiagnosis();
            this.ClearDiagnosisBusinessResult();
            this.SortByDiagnosisColumn = false;
            if (addSort)
            {
                this.AddSort();
            }
        }

        public ViewCommand CloseCurrentDiagnosisCommand
        {
            get { return GetValue(CloseCurrentDiagnosisCommandProperty); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Clears all warnings for all the actions.
        /// </summary>
        private void ClearDiagnosis()
        {
            foreach (var actionView in this.CurrentItems)
            {
                actionView.HasWarning = DiagnosisInfoLevel.None;
            }
        }
        
        /// <summary>
        /// Only items whose level is exactly Warning and whose id is in modifiedActionIds are reset
        /// and removed from _dicDiagnosisBrByAction. Items at other levels keep their state.
        /// </summary>
        private void ClearDiagnosisOnModifiedActions(IEnumerable<Guid> modifiedActionIds)
        {
            foreach (var actionView in CurrentItems.Where(v => v.HasWarning.Equals(DiagnosisInfoLevel.Warning)))
            {
                if (modifiedActionIds.Contains(actionView.Id))
                {
                    actionView.HasWarning = DiagnosisInfoLevel.None;
                    _dicDiagnosisBrByAction.Remove(actionView.Id);
                }
            }
        }

        /// <summary>
        /// Clears the diagnosis business result.
        /// </summary>
        private void ClearDiagnosisBusinessResult()
        {
            // Hides the diagnosis column by setting Denied, and raises the change notification by
            // its literal name so bound views refresh.
            this.ClearBusinessResult();
            this.DisplayDiagnosisColumn = RightType.Denied;
            this.RaisePropertyChanged("DisplayDiagnosisColumn");
        }

        /// <summary>
        /// Force use diagnosis with dispatcher view.
        /// </summary>
        /// <param name="diagnosisCategory">diagnosis category</param>
        public void RunDiagnosisWithDispatcher(DiagnosisCategory diagnosisCategory)
        {
            // The dispatcher flag stays true only while RunDiagnosis runs; the finally block
            // resets it even if that call throws.
            this._useDiagnosisDispatcher = true;
            try
            {
                this.CurrentDiagnosisCategory = diagnosisCategory;
                this.RunDiagnosis();
            }
            finally
            {
                this._useDiagnosisDispatcher = false;
            }
        }

        /// <summary>
        /// Execute a diagnosis on the actions.
        /// </summary>
        public void RunDiagnosis()
        {
            // Any category not in the switch leaves the kind at Unspecified. Then the service is
            // not called and the later checks use whatever _diagnosisBusinessResult already holds.
            var kindOfDiagnoses = DiagnosisKind.Unspecified;
            CurrentTabControlIndex = 0;
            Hourglass.StartWait();
            try
            {
                this.ClearDiagnosis();
                this.ClearBusinessResult();

                switch (this.CurrentDiagnosisCategory)
                {
                    case DiagnosisCategory.FolderException:
                        // FolderException always asks for the diagnoses activated for
                        // ActionPlanning, but the service call below still uses
                        // CurrentDiagnosisContext.
                        kindOfDiagnoses = DiagnosisManager.GetActivatedDiagnoses(DiagnosisContext.ActionPlanning, DiagnosisCategory.Unspecified);
                        break;

                    case DiagnosisCategory.FolderWarning:
                        kindOfDiagnoses = this.GetDiagnoses(false, false);
                        break;

                    case DiagnosisCategory.FolderStock:
                        // FolderStock also turns on sorting by the diagnosis column and limits the
                        // run to the StockPotassium kind.
                        this.SortByDiagnosisColumn = true;
                        kindOfDiagnoses = DiagnosisKind.StockPotassium;
                        break;
                }

                var context = this.CurrentDiagnosisContext;
                if (kindOfDiagnoses != DiagnosisKind.Unspecified)
                {
                    var actions = this.CurrentItems.Select(item => item.Entity).ToList();
                    if (CurrentDiagnosisCategory == DiagnosisCategory.FolderStock)
                    {
                        // For stock diagnosis, only actions whose description has a SourceId are
                        // sent to the service.
                        actions = actions.Where(ac => ac.ActionDescription.SourceId.HasValue).ToList();
                    }
                    // The result is passed out, so the service replaces the field itself.
                    ServiceProviderHelper<IDiagnosisManagerService>.Instance.ActionDiagnosis(
                        context, kindOfDiagnoses, actions, this.UnitSettings, out this._diagnosisBusinessResult);
                }

                // On error-level violations the result is thrown and the method returns before the
                // column is shown; the finally block still stops the hourglass.
                if (this._diagnosisBusinessResult != null && this._diagnosisBusinessResult.HasViolations(Data.BusinessViolationLevel.Error))
                {
                    this.ThrowBusinessResult(this._diagnosisBusinessResult);
                    return;
                }
                
                // Without errors the column becomes editable and the result, possibly null, is
                // passed on for display.
                this.DisplayDiagnosisColumn = RightType.AllowModification;
                this.RaisePropertyChanged("DisplayDiagnosisColumn");
                this.DisplayDiagnosisBusinessResult(true, this._diagnosisBusinessResult);
            }
            finally
            {
                Hourglass.StopWait();
            }
        }

        private void UpdateDiagSummary(DiagnosisCategory category)
        {
            // Counts only items at exactly Warning level. Any count above zero shows an alert with
            // a summary text; zero shows the no-alert state under the same title key.
            var warningCounter = this.CurrentItems.Count(i => i.HasWarning.Equals(DiagnosisInfoLevel.Warning));
            if (warningCounter > 0) 
            {
                var warningSummary = GetDiagnosisWarningSummary(category, warningCounter);
                this.DiagSummary.ShowAlert(ApplicationResources.Instance.GetString("Core.Action.InputActionForm.DiagSupply"), warningSummary);
            }
            else
            {
                this.DiagSummary.ShowNoAlert(ApplicationResources.Instance.GetString("Core.Action.InputActionForm.DiagSupply"));
            }
        }

        private static string GetDiagnosisWarningSummary(DiagnosisCategory category, int warningCounter)
        {
            // Text is produced only for FolderStock. A count of 1 gives OneActionContainsAlerts, 3
            // gives NActionsContainsAlerts formatted with 3, and any other category gives an empty
            // string.
            if (warningCounter == 1)
            {
                return (category == DiagnosisCategory.FolderStock)
                    ? ApplicationResources.Instance.GetString(
                        "Core.Action.InputActionForm.OneActionContainsAlerts")
                    : string.Empty;
            }

            return (category == DiagnosisCategory.FolderStock)
                ? ApplicationResources.Instance.GetString(
                    "Core.Action.InputActionForm.NActionsContainsAlerts", warningCounter)
                : string.Empty;
        }

        #endregion
    }
}
