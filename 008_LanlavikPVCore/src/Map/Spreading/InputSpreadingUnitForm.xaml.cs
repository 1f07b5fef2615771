/*
 * Drives the entry form for spreading units. It builds its module, wires command targets and event
 * handlers, and exposes two commands: one runs the spreading-plan tool and the other runs the plot
 * SPE update tool. Both command handlers follow the same path: save pending edits, check
 * preconditions and warn on failure, show a settings dialog, run the tool with a fresh
 * BusinessResult, report that result through the module, then refresh the sheets the tool names.
 * Visibility of the SPE surface columns follows PlotSettings, applied at construction and again
 * each time the plot settings notifier fires.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Characteristic;
using Lanlavik.PV.Core.Map.Spreading.Filter;
using Lanlavik.PV.Core.Map.Spreading.InputSpreadingUnit;
using Lanlavik.PV.Core.Printing;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;
using Lanlavik.Windows.Host;

namespace Lanlavik.PV.Core.Map.Spreading
{
    // ---------------------------------------------------------------------------
    // Form
    // ---------------------------------------------------------------------------

    public partial class InputSpreadingUnitForm : UIEntityForm.UIEntityForm
    {
        private void InitializeModule()
        {
            // The filter module is built first because the input module takes it in its
            // constructor.
            var spreadingUnitBusinessFilterModule = new SpreadingUnitBusinessFilterModule(new InputDefaultFilterSettingsModule((ISettingsService)null));

            Module = new InputSpreadingUnitModule(spreadingUnitBusinessFilterModule);
        }

        /// <summary>
        /// Module.
        /// </summary>
        public InputSpreadingUnitModule Module
        {
            get => (InputSpreadingUnitModule)InternalModule;
            // Both base slots receive the same instance, and the getter casts InternalModule back,
            // so assigning only one slot would leave the base members looking at a different
            // module. Map mode is enabled on every assignment.
            set
            {
                InternalPVModule = value;
                InternalModule = value;
                InternalPVModule.IsModeMapAllowed = true;
            }
        }

        /// <summary>
        /// Mise à jour des parcelles SPE 
        /// </summary>
        public DelegateCommand UpdatePlotSpeCommand { get; private set; }

        /// <summary>
        /// Calcul des plan d'épandage
        /// </summary>
        public DelegateCommand ComputeSpreadingPlanCommand { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public InputSpreadingUnitForm()
        {

            // The commands are created before InitializeComponent, so they already exist when the
            // markup is loaded.
            UpdatePlotSpeCommand = new DelegateCommand(UpdatePlotSpeCommand_Execute);
            // Only this command has a CanExecute, and it delegates to
            // SpreadingPlanTool.CanExecute. It is re-evaluated on selection changes and on MapMode
            // or ActiveSheetId changes.
            ComputeSpreadingPlanCommand = new DelegateCommand(ComputeSpreadingPlanCommand_Execute,
                                                              ComputeSpreadingPlanCommand_CanExecute);

            InitializeComponent();
            // This must follow InitializeComponent and come before the subscriptions below, which
            // dereference Module.
            InitializeModule();

            Function chosenFunction = FunctionManager.Instance.GetFunction("114");
            // Text and Map display modes are added only when function "114" is found with
            // ViewModifyDelete rights. For any other right, or a missing function, neither mode is
            // added.
            if (chosenFunction != null && chosenFunction.RightType == RightType.ViewModifyDelete)
            {
                AllowedDisplayDataModes.Add(Progiciel.Windows.Input.DisplayDataModesAvailables.Text);
                AllowedDisplayDataModes.Add(Progiciel.Windows.Input.DisplayDataModesAvailables.Map);
            }

            // Routed commands raised by these import and export controls are resolved against this
            // form. The Closed handler sets the same targets back to null.
            xImportWizardExclusionCause.CommandTarget = this;
            xImportWizardSecondaryObject.CommandTarget = this;
            xImportSecondaryObjectDXF.CommandTarget = this;
            xExportSecondaryObjectSHPSpreadingUnit.CommandTarget = this;
            xImportSecondaryObjectSHP.CommandTarget = this;
            xImportWizardELMID.CommandTarget = this;
            xImportELMID.CommandTarget = this;

            Module.CurrentItems.CollectionChanged += CurrentItems_CollectionChanged;
            Module.CurrentItems.SelectionChanged += CurrentItems_SelectionChanged;

            Module.PropertyChanged += Module_PropertyChanged;

            // The form subscribes to plot settings changes so SPE column visibility can follow
            // them. The Closed handler removes this subscription.
            Module.InstanceFor<UINotifier<PlotSettingsNotifierEventArgs>>(SettingsNotifierDescriptions.PlotSettingsNotifierDescription).Notified += PlotSettings_Notified;
            Closed += InputSpreadingUnitForm_Closed;
            // Initial column state comes from the stored PlotSettings. Later changes arrive
            // through PlotSettings_Notified.
            InitializeSpeColumns(SettingsManager.GetSettings<PlotSettings>());
        }

        private void CurrentItems_SelectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ComputeSpreadingPlanCommand.Refresh();
        }

        /// <summary>
        /// Both property names lead to the same refresh, because each can change the result of
        /// SpreadingPlanTool.CanExecute.
        /// </summary>
        private void Module_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MapMode")
            {
                ComputeSpreadingPlanCommand.Refresh();
            }

            if (e.PropertyName == nameof(Module.ActiveSheetId))
            {
                ComputeSpreadingPlanCommand.Refresh();
            }
        }

        private void ComputeSpreadingPlanCommand_Execute(object parameter)
        {

            // Pending edits are saved first. If the save reports failure, the command stops
            // without any warning from here.
            bool allGood = Module.Manager.SaveExecutedDefault(this);

            if (!allGood)
            {
                return;
            }

            // The checks run in a fixed order: map mode, exclusion-cause sheet, single farm, open
            // advice. The first failing check shows its warning and ends the command.
            if (!Module.IsMapMode)
            {
                DialogBox.Warning("Core.Map.Spreading.SpreadingPlanToolMessage.NotInsideMap");
                return;
            }

            if (!SpeToolConditionsChecker.ExclusionCauseFarmGroupExist(Module.SheetModule))
            {
                DialogBox.Warning("Core.Map.Spreading.SpreadingPlanToolMessage.ExclusionCauseSheetNotFound");
                return;
            }

            if (!SpeToolConditionsChecker.SelectionSameFarm(Module))
            {
                DialogBox.Warning("Core.Map.Spreading.SpreadingPlanToolMessage.UniqueFarmError");
                return;
            }

            // After the single-farm check, the FarmId of the first selected item stands for the
            // whole selection. The advice for that farm must be open, which is the opposite of the
            // update command's rule that all advices must be closed.
            Guid currentFarmId = Module.CurrentItems.SelectedItems.Select(item => item.FarmId).First();
            if (!Module.IsAdviceOpen(currentFarmId))
            {
                DialogBox.Warning("Core.Map.Spreading.SpreadingUnit.ComputeSpreadingPlanWarning");
                return;
            }

            var spreadingPlanTool = new SpreadingPlanTool();

            spreadingPlanTool.SpreadingUnitModule = Module;

            using (var form = new SpeToolForm(Module, Module))
            {
                // The dialog shows the farm of the first selected view and, as FieldCount, the
                // number of selected views. For example, three selected units give FieldCount 3.
                form.Farm = Module.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(spreadingPlanTool.SelectedViews().First().FarmId);
                form.FieldCount = spreadingPlanTool.SelectedViews().Count();
                form.SpeSettingsKind = SPESettingsKind.SpreadingPlan;
                // Cancelling returns before SetupSettings or Run, so the tool has done nothing at
                // that point.
                if (form.ShowDialog(DialogHostButton.Close) == DialogResult.Cancel)
                {
                    return;
                }
            }

            // Settings are set up only after the dialog is confirmed. The SNA sheet check that
            // follows reads IsSNATakenAccount from the tool.
            spreadingPlanTool.SetupSettings();
            if (spreadingPlanTool.IsSNATakenAccount && !SpeToolConditionsChecker.SnsSheetVisible(Module.SheetModule))
            {
                DialogBox.Warning("Core.Map.Spreading.SpreadingPlanToolMessage.SnaSheetNotVisible");
                return;
            }

            spreadingPlanTool.Br = new BusinessResult();
            spreadingPlanTool.Run();
            // The result is handed to the module even when the tool reported problems, and the
            // flow continues to the message and refresh.
            Module.CheckBusinessResult(spreadingPlanTool.Br);

            // Ids are captured before RefreshData so the processed units can be found again among
            // the refreshed items.
            var ids = new HashSet<Guid>(spreadingPlanTool.SelectedViews().Select(item => item.Id));

            DialogBox.ShowMessage("Core.Map.Spreading.SpreadingPlanToolMessage.Updated", MessageBoxButton.OK, new object[] { spreadingPlanTool.SelectedViews().Count() });
            // Only the sheets returned by the tool are refreshed. The third argument is true here
            // but false in the update command.
            Module.RefreshData(null, spreadingPlanTool.GetSheetsRefresh().ToList(), true, false, false);

            SpeToolHelper.EnsureSheetVisible(Module.SheetModule.FindSheet(SheetBusinessKindKind.SpreadingUnit));

            // The first argument holds the current items whose Id is in the set, the second the
            // selected items whose Id is not. For example, with ids {A,B} and a selection of
            // {A,B,X}, the first is {A,B} and the second is {X}.
            Module.CurrentItems.UpdateSelection(
                Module.CurrentItems.Where(item => ids.Contains(item.Id)),
                Module.CurrentItems.SelectedItems.Where(item => !ids.Contains(item.Id)));
        }

        private bool ComputeSpreadingPlanCommand_CanExecute(object parameter)
        {
            return SpreadingPlanTool.CanExecute(Module);
        }

        private void UpdatePlotSpeCommand_Execute(object parameter)
        {
            // Save(false) must succeed before any precondition is checked or any dialog is opened.
            if (!Module.Save(false))
            {
                return;
            }

            // The check covers every farm in the default filter, not just a selection. Any open
            // advice blocks the update.
            if (!UpdatePlotSpeTool.AllAdvicesClosed(Module.DefaultFilter.FarmIds))
            {
                DialogBox.Warning("Core.Map.Spreading.UpdatePlotSpeToolMessage.AdvicesNotClosed");
                return;
            }

            var updatePlotSpeTool = new UpdatePlotSpeTool();
            updatePlotSpeTool.ObjectProvider = Module;

            updatePlotSpeTool.ObjectBusinessKinds = Module.ObjectBusinessKindDataProvider.Content;
            updatePlotSpeTool.SpeKinds = Module.InstanceFor<SpeKindDataProvider>(SpeKindDataProvider.Description).Content;

            updatePlotSpeTool.FarmIds = Module.DefaultFilter.FarmIds;

            // The sheet module is passed to the tool only when a map engine exists.
            if (Module.MapEngine != null)
            {
                updatePlotSpeTool.SheetModule = Module.SheetModule;
            }

            using (var form = new UpdatePlotSpeToolForm())
            {
                // The SNA default comes from the spreading-plan settings of the filter's farms.
                BusinessResult<List<SpeSettings>> settingsLoadResult = ServiceProviderHelper<ISettingsService>.Instance.LoadSpeSettings(updatePlotSpeTool.FarmIds, SPESettingsKind.SpreadingPlan);
                bool isSNATakenAccount = false;
                // The default is true only when at least one setting was loaded and every loaded
                // setting has the same value, which is true. For example, [true,true] gives true,
                // [true,false] gives false, and an empty or null list gives false.
                if (settingsLoadResult.Value?.Count > 0)
                {
                    if (settingsLoadResult.Value.Select(item => item.IsSNATakenAccount).AllEqual())
                    {
                        isSNATakenAccount = settingsLoadResult.Value[0].IsSNATakenAccount;
                    }
                }
                // The dialog starts from the filter's harvest year and the SNA default computed
                // above.
                form.Module.Load(Module.DefaultFilter.HarvestYearId, isSNATakenAccount);

                if (form.ShowDialog(DialogHostButton.Close) == DialogResult.Cancel)
                {
                    return;
                }

                // Values chosen in the dialog replace those defaults, so the tool runs with what
                // the user confirmed and not with the filter's year.
                updatePlotSpeTool.HarvestYearId = form.Module.CurrentItem.HarvestYearId;
                updatePlotSpeTool.HandleSna = form.Module.CurrentItem.HandleSna;
            }

            updatePlotSpeTool.Br = new BusinessResult();
            updatePlotSpeTool.Run();
            Module.CheckBusinessResult(updatePlotSpeTool.Br);

            // Unlike the spreading-plan command, this command shows no count message and restores
            // no selection after refreshing.
            Module.RefreshData(null, updatePlotSpeTool.GetSheetsRefresh().ToList(), false, false, false);
        }

        /// <summary>
        /// The notifier subscription is removed and command targets are cleared when the form
        /// closes. The CurrentItems and Module subscriptions made in the constructor are not
        /// touched here.
        /// </summary>
        private void InputSpreadingUnitForm_Closed(object sender, EventArgs e)
        {
            Module.InstanceFor<UINotifier<PlotSettingsNotifierEventArgs>>(SettingsNotifierDescriptions.PlotSettingsNotifierDescription).Notified -= PlotSettings_Notified;

            xImportWizardExclusionCause.CommandTarget = null;
            xImportWizardSecondaryObject.CommandTarget = null;
            xImportSecondaryObjectDXF.CommandTarget = null;
            xImportSecondaryObjectSHP.CommandTarget = null;
            xExportSecondaryObjectSHPSpreadingUnit.CommandTarget = null;
            xImportWizardELMID.CommandTarget = null;
            xImportELMID.CommandTarget = null;
        }

        private void PlotSettings_Notified(object sender, PlotSettingsNotifierEventArgs e)
        {
            // The same column logic as at construction is re-applied with the settings carried by
            // the notification.
            InitializeSpeColumns(e.Settings);
        }

        private void CurrentItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change to the item collection re-evaluates the spreading-unit printing command,
            // so its enabled state tracks the current items.
            Printing.SpreadingUnitSelection.SpreadingUnitPrintingCommand.PrintingCommand.Refresh();
        }

        protected override bool LoadData()
        {
            // Characteristic columns are set up before loading.
            CharacteristicColumnHelper.InitCharacteristicColumns(Module, xInputSpreadingUnitMaster, Concept.SpreadingUnitCharacteristic);

            var returnValue = Module.LoadData();
            // Headers are set after Module.LoadData because they read
            // Module.SurfaceLookupUnit.Symbol. They are set whatever LoadData returns, and that
            // result is passed through unchanged.
            SetAreaColumnHeaders();
            return returnValue;
        }

        protected override BusinessFilter.BusinessFilterForm GetBusinessFilterForm()
        {
            return new SpreadingUnitBusinessFilterForm(Module.BusinessFilterModule);
        }

        /// <summary>
        /// Each of the three SPE kinds controls three columns. When its flag equals 1, the surface
        /// column is editable and the excluded-surface and causes columns are read-only. Any other
        /// value hides all three. For example, IsSPEManureManaged = 0 hides every manure column.
        /// </summary>
        private void InitializeSpeColumns(PlotSettings plotSettings)
        {
            FunctionManager.SetOverrideRightType(xColumnSpreadingUnitSPEManureSurface, plotSettings.IsSPEManureManaged == 1 ? RightType.ViewModifyDelete : RightType.Hide);
            FunctionManager.SetOverrideRightType(xColumnSpreadingUnitExcludedSPEManureSurface, plotSettings.IsSPEManureManaged == 1 ? RightType.View : RightType.Hide);
            FunctionManager.SetOverrideRightType(xColumnSpreadingUnitExcludedCausesSPEManure, plotSettings.IsSPEManureManaged == 1 ? RightType.View : RightType.Hide);

            FunctionManager.SetOverrideRightType(xColumnSpreadingUnitSPELiquidManureSurface, plotSettings.IsSPELiquidManureManaged == 1 ? RightType.ViewModifyDelete : RightType.Hide);
            FunctionManager.SetOverrideRightType(xColumnSpreadingUnitExcludedSPELiquidManureSurface, plotSettings.IsSPELiquidManureManaged == 1 ? RightType.View : RightType.Hide);
            FunctionManager.SetOverrideRightType(xColumnSpreadingUnitExcludedCausesSPELiquidManure, plotSettings.IsSPELiquidManureManaged == 1 ? RightType.View : RightType.Hide);

            FunctionManager.SetOverrideRightType(xColumnSpreadingUnitSPEOtherSurface, plotSettings.IsSPEOtherManaged == 1 ? RightType.ViewModifyDelete : RightType.Hide);
            FunctionManager.SetOverrideRightType(xColumnSpreadingUnitExcludedSPEOtherSurface, plotSettings.IsSPEOtherManaged == 1 ? RightType.View : RightType.Hide);
            FunctionManager.SetOverrideRightType(xColumnSpreadingUnitExcludedCausesSPEOther, plotSettings.IsSPEOtherManaged == 1 ? RightType.View : RightType.Hide);
        }

        /// <summary>
        /// Every area header is formatted with the same surface unit symbol, so a change of unit
        /// relabels all nine columns together.
        /// </summary>
        private void SetAreaColumnHeaders()
        {
            xColumnSpreadingUnitSurface.Header = ApplicationResources.Instance.GetString("Core.Map.Spreading.SpreadingUnit.SurfaceWithUnit", Module.SurfaceLookupUnit.Symbol);
            xColumnSpreadingUnitPlanSurface.Header = ApplicationResources.Instance.GetString("Core.Map.Spreading.SpreadingUnit.PlanSurfaceWithUnit", Module.SurfaceLookupUnit.Symbol);
            xColumnSpreadingUnitSPEManureSurface.Header = ApplicationResources.Instance.GetString("Core.Map.Spreading.SpreadingUnit.SPEManureWithUnit", Module.SurfaceLookupUnit.Symbol);
            xColumnSpreadingUnitExcludedSPEManureSurface.Header = ApplicationResources.Instance.GetString("Core.Map.Spreading.SpreadingUnit.ExcludedSPEManureWithUnit", Module.SurfaceLookupUnit.Symbol);
            xColumnSpreadingUnitSPELiquidManureSurface.Header = ApplicationResources.Instance.GetString("Core.Map.Spreading.SpreadingUnit.SPELiquidManureWithUnit", Module.SurfaceLookupUnit.Symbol);
            xColumnSpreadingUnitExcludedSPELiquidManureSurface.Header = ApplicationResources.Instance.GetString("Core.Map.Spreading.SpreadingUnit.ExcludedSPELiquidManureWithUnit", Module.SurfaceLookupUnit.Symbol);
            xColumnSpreadingUnitSPEOtherSurface.Header = ApplicationResources.Instance.GetString("Core.Map.Spreading.SpreadingUnit.SPEOtherWithUnit", Module.SurfaceLookupUnit.Symbol);
            xColumnSpreadingUnitExcludedSPEOtherSurface.Header = ApplicationResources.Instance.GetString("Core.Map.Spreading.SpreadingUnit.ExcludedSPEOtherWithUnit", Module.SurfaceLookupUnit.Symbol);
            xColumnSpreadingUnitSNE.Header = ApplicationResources.Instance.GetString("Core.Map.Spreading.SpreadingUnit.SNEWithUnit", Module.SurfaceLookupUnit.Symbol);
        }
    }
}
