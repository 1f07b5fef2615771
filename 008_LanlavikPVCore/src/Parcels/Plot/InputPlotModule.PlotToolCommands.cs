/*
 * Provides the plot-input module's tool commands, the right types that gate grouped edits of plot
 * fields, and upkeep of each plot's PAC data. Static command handlers receive the module as
 * e.EntityView and forward to instance methods. Each tool launcher first calls
 * Manager.SaveExecutedDefault and stops if it returns false; it then holds the tool in a property,
 * which the Is... flags expose while it is set. The Eval...RightType methods combine function
 * rights with the selection counters _countMainPlotSelected, _countSecondaryPlotSelected and
 * _countPreviousPlotSelected, so they depend on those counters matching
 * CurrentItems.SelectedItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using System.Runtime.InteropServices;

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Parcels.Plot;

using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Export;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.SNA.Substract;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Parcels.Plot.IsletExtension;
using Lanlavik.PV.Core.Parcels.Plot.OverlapCorrection;
using Lanlavik.PV.Core.Parcels.Plot.PERSynthesis;
using Lanlavik.PV.Core.UIEntityForm;

using Lanlavik.IC.Core;
using Lanlavik.IC.Common.Linq;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Rights;
using Lanlavik.Windows.Rights;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.ServiceModel;
using System.ComponentModel.Design;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Settings;
using Lanlavik.IC.Common;
using Lanlavik.PV.Common.Action;
using static Lanlavik.PV.Common.Action.ActionFilter;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Core.List;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class InputPlotModule : PVModule<Lanlavik.PV.Common.Parcels.Plot.Plot, InputPlot.PlotView>, IEnvironmentInfo, Lanlavik.PV.Core.Action.IActionModal<InputPlotModule, Lanlavik.PV.Common.Parcels.Plot.Plot, InputPlot.PlotView>
    {
        #region  SNASubstract

        /// <summary>
        /// Static and recomputed on every read: Collapsed when SpeToolHelper reports the SNA
        /// subtraction unavailable, Visible otherwise.
        /// </summary>
        public static Visibility SNASubstractVisibility
        {
            get
            {
                // on le cache juste s'il n'est pas dispo.
                if (!Map.Spreading.SpeToolHelper.IsSubstractSnaAvailable()) return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Picks the target plots from the map selection. With nothing selected, it takes every
        /// current item whose MapObjectId is not Guid.Empty; for example, 5 items of which 3 are
        /// mapped give 3 plots. Otherwise it takes one view per selected geometry, looked up by
        /// geometry id.
        /// </summary>
        private static void SNASubstractExecute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e)
        {
            InputPlotModule plotModule = e.EntityView;

            List<InputPlot.PlotView> plots;
            // si on n'a rien sélectionné, on applique à toutes les parcelles cartographiées
            if (plotModule.MapEngine.Content.Selection.Count == 0)
                plots
                    = (from plot
                       in plotModule.CurrentItems
                       where plot.MapObjectId != Guid.Empty
                       select plot).ToList();
            else
                plots = (from geo
                            in plotModule.MapEngine.Content.Selection
                         select (InputPlot.PlotView)plotModule.GetIMapObjectView(geo.Id)).ToList();

            // Hands the chosen list to the instance overload, which does the save check and runs
            // the tool.
            e.EntityView.SNASubstractExecute(plots);
        }

        /// <summary>
        /// Reads the command registered under SNASubstractCommandProperty; the other command
        /// getters in this class follow the same pattern.
        /// </summary>
        public ViewCommand SNASubstractCommand { get { return GetValue(SNASubstractCommandProperty); } }

        /// <summary>
        /// Set only for the duration of the Execute call below, so code reached from inside Execute
        /// can reach the running tool through the module.
        /// </summary>
        public SNASubstractTool SNASubstractTool { get; private set; }

        /// <summary>
        /// Runs the subtraction synchronously. Plots and PlotModule must be set before Execute, and
        /// the property is reset to null once Execute returns.
        /// </summary>
        private void SNASubstractExecute(List<InputPlot.PlotView> plots)
        {
            // When the save step returns false, no tool is created and nothing changes.
            if (!Manager.SaveExecutedDefault(this)) return;

            SNASubstractTool = new SNASubstractTool();
            SNASubstractTool.Plots = plots;
            SNASubstractTool.PlotModule = this;
            SNASubstractTool.Execute();
            SNASubstractTool = null;
        }

        #endregion  SNASubstract

        #region Plot overlap correction

        private static void PlotOverlapCorrectExecute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e)
        {
            e.EntityView.PlotOverlapCorrectExecute();
        }

        public ViewCommand PlotOverlapCorrectCommand { get { return GetValue(PlotOverlapCorrectCommandProperty); } }

        /// <summary>
        /// Holds the running overlap-correction module. In this part it is cleared only when Start
        /// fails.
        /// </summary>
        public PlotOverlapCorrectModule PlotOverlapCorrectModule { get; private set; }

        /// <summary>
        /// True while a correction module is held, so bindings can tell that a correction session
        /// is open.
        /// </summary>
        public bool IsPlotOverlapCorrecting { get { return PlotOverlapCorrectModule != null; } }

        private void PlotOverlapCorrectExecute()
        {
            if (!Manager.SaveExecutedDefault(this)) return;

            PlotOverlapCorrectModule = new PlotOverlapCorrectModule();
            PlotOverlapCorrectModule.PlotModule = this;

            // When Start returns false, the module is dropped so IsPlotOverlapCorrecting reads
            // false again; on success it stays assigned after this method returns.
            if (!PlotOverlapCorrectModule.Start())
            {
                PlotOverlapCorrectModule = null;
            }
        }        

        #endregion Plot overlap correction        

        #region Associate Previous Plots

        private static void AssociatePreviousPlotsExecute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e)
        {
            e.EntityView.AssociatePreviousPlotsExecute();
        }


        public ViewCommand AssociatePreviousPlotsCommand { get { return GetValue(AssociatePreviousPlotsCommandProperty); } }


        /// <summary>
        /// Asks the service to link each working plot to a previous plot, reloads the list if any
        /// links were made, and reports how many plots were and were not linked. The working set
        /// comes from PlotOverlapCorrectModule.GetWorkingPlots, not from the map selection.
        /// </summary>
        private void AssociatePreviousPlotsExecute()
        {
            List<InputPlot.PlotView> workingPlots = PlotOverlapCorrectModule.GetWorkingPlots(this);
            BusinessResult<List<Guid>> result;
            // The wait indicator covers only the service call and is disposed before the result is
            // checked or any dialog is shown.
            using (new Wait())
            {
                // RespectThreshold is false and the ids are deduplicated through a HashSet, so
                // each working plot is sent once at EditableEntity level.
                PlotFilter ppFilter = new PlotFilter()
                {
                    RespectThreshold = false,
                    Ids = new HashSet<Guid>(workingPlots.Select(item => item.Id)),
                    LoadingLevel = LoadingLevel.EditableEntity
                };

                result = ServiceProviderHelper<IInputPlotService>.Instance.AssociatePreviousPlot(ppFilter);
            }
            // The result is checked before its Value is read below.
            CheckBusinessResult(result);
            // A HashSet, so a plot id returned twice counts once in the message.
            HashSet<Guid> associatedPlotIds = new HashSet<Guid>(result.Value);
            if (associatedPlotIds.Count != 0)
            {
                // Selected ids are captured before RefreshData reloads the items, because
                // afterwards the selection can only be matched by id.
                HashSet<Guid> initialSelection = new HashSet<Guid>(CurrentItems.SelectedItems.Select(item => item.Id));
                RefreshData(null, LookupActiveSheet.Yield().ToList(), IsMainModule, false, false);
                // Rebuilds the selection by id: it passes the reloaded items whose ids were
                // selected before, and the selected items whose ids were not.
                CurrentItems.UpdateSelection(CurrentItems.Where(item => initialSelection.Contains(item.Id)), CurrentItems.SelectedItems.Where(item => !initialSelection.Contains(item.Id)));
            }
            // The second count is derived: with 10 working plots and 4 associated ids, the message
            // receives 4 and 6. It is shown even when nothing was associated.
            DialogBox.ShowMessage("Core.Parcels.Plot.InputPlotForm.AssociatePreviousPlotsResult", MessageBoxButton.OK, associatedPlotIds.Count, workingPlots.Count - associatedPlotIds.Count);
        }
        #endregion Associate Previous Plots

        #region Plots islet extension

        private static void PlotIsletExtensionExecute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e)
        {
            e.EntityView.PlotIsletExtensionExecute();
        }

        public ViewCommand PlotIsletExtensionCommand { get { return GetValue(PlotIsletExtensionCommandProperty); } }

        public PlotIsletExtensionModule PlotIsletExtensionModule { get; private set; }

        /// <summary>
        /// True while an islet-extension module is held.
        /// </summary>
        public bool IsPlotIsletExtending { get { return PlotIsletExtensionModule != null; } }

        /// <summary>
        /// Same pattern as the overlap correction: save gate, then create the module, attach this
        /// module, and keep it only if Start succeeds.
        /// </summary>
        private void PlotIsletExtensionExecute()
        {
            if (!Manager.SaveExecutedDefault(this)) return;

            PlotIsletExtensionModule = new PlotIsletExtensionModule();

            PlotIsletExtensionModule.PlotModule = this;

            // A failed Start releases the module so IsPlotIsletExtending reads false.
            if (!PlotIsletExtensionModule.Start())
            {
                PlotIsletExtensionModule = null;
            }
        }
        #endregion Plots islet extension


        #region GroupedPlotPACOverrideRights

        /// <summary>
        /// The setter raises PropertyChanged only on an actual change, so re-evaluating to the same
        /// right does not refresh bindings.
        /// </summary>
        public RightType GroupedPlotPACOverrideRightType
        {
            get { return _groupedPlotPACRightType; }
            private set
            {
                if (_groupedPlotPACRightType == value)
                    return;
                _groupedPlotPACRightType = value;
                RaisePropertyChanged(nameof(GroupedPlotPACOverrideRightType));
            }
        }

        /// <summary>
        /// Returns None unless function "138" exists with ReadWrite. Returns Read when some
        /// selected plot is not a main plot; for example, 3 selected with 2 main gives Read. It
        /// returns ReadWrite when all selected plots are main, and also when nothing is selected.
        /// </summary>
        private RightType EvalGroupedPlotPACRightType()
        {
            // Récupère le right de la function
            if (FunctionManager.Instance.GetFunction("138") == null ||
                FunctionManager.Instance.GetFunction("138").RightType != RightType.ReadWrite)
                return RightType.None;

            // Pas de sélection, on peut le modifier pour les nouvelles parcelles principales
            if (CurrentItems.SelectedItems.Count > 0 && _countMainPlotSelected != CurrentItems.SelectedItems.Count)
                return RightType.Read;

            return RightType.ReadWrite;
        }

        #endregion


        #region GroupedPlotPEROverrideRights

        public RightType GroupedPlotPEROverrideRightType
        {
            get { return _groupedPlotPERRightType; }
            private set
            {
                if (_groupedPlotPERRightType == value)
                    return;
                _groupedPlotPERRightType = value;
                RaisePropertyChanged(nameof(GroupedPlotPEROverrideRightType));
            }
        }

        /// <summary>
        /// Returns None unless function "275" exists with ReadWrite. Returns ReadWrite only when
        /// the selection is non-empty and made entirely of one kind: 4 selected with 4 secondary
        /// gives ReadWrite, while 2 main plus 2 secondary gives Read. An empty selection also gives
        /// Read, unlike the PAC rule.
        /// </summary>
        private RightType EvalGroupedPlotPERRightType()
        {
            // Récupère le right de la function
            if (FunctionManager.Instance.GetFunction("275") == null ||
                FunctionManager.Instance.GetFunction("275").RightType != RightType.ReadWrite)
                return RightType.None;

            // Sélection uniquement de parcelles principales, secondaires ou précédentes : on peut le modifier
            if (CurrentItems.SelectedItems.Count > 0)
                if (CurrentItems.SelectedItems.Count == _countMainPlotSelected
                    || CurrentItems.SelectedItems.Count == _countSecondaryPlotSelected
                    || CurrentItems.SelectedItems.Count == _countPreviousPlotSelected)
                    return RightType.ReadWrite;

            return RightType.Read;
        }

        #endregion


        #region GroupedPlotSpecificationOverrideRights

        public RightType GroupedPlotSpecificationOverrideRightType
        {
            get { return _groupedPlotSpecificationRightType; }
            private set
            {
                if (_groupedPlotSpecificationRightType == value)
                    return;
                _groupedPlotSpecificationRightType = value;
                RaisePropertyChanged(nameof(GroupedPlotSpecificationOverrideRightType));
            }
        }

        /// <summary>
        /// Checks the write right of function "223" through HasRight instead of comparing
        /// RightType. Returns ReadWrite for a non-empty selection that contains no previous plot,
        /// and Read otherwise, including for an empty selection.
        /// </summary>
        private RightType EvalGroupedPlotSpecificationOverrideRightType()
        {
            // Récupère le right de la function
            if (!FunctionManagerClientHelper.HasRight(FunctionManager.Instance, "223", RightKind.Write))
                return RightType.None;

            // Sélection sans parcelle précédente : on peut la modifier
            if (CurrentItems.SelectedItems.Count > 0 && _countPreviousPlotSelected == 0)
                return RightType.ReadWrite;

            return RightType.Read;
        }

        #endregion


        /// <summary>
        /// Constant: the PAC number is always editable.
        /// </summary>
        public static RightType PlotPACNumberRightType
        {
            get { return RightType.ReadWrite; }
        }

        // Here it is about gathering of PlotView, so plot of the current sheet : no need to run the business rule on all the gathering
        public static RightType OrganicAgricultureConductRightType
        {
            // Depends only on the solution country code, so the same value applies to every plot.
            get
            {
                if (PlotRule.IsOrganicAgricultureConductManagedCountry(FunctionManagerClientHelper.GetSolutionCountryCode()))
                    return RightType.ReadWrite;
                else
                    return RightType.None;
            }
        }

        /// <summary>
        /// Mirrors the conduct right: the label is hidden when the conduct is not managed and shown
        /// otherwise.
        /// </summary>
        public static RightType PACTabOrganicAgricultureConductLabelRightType
        {
            get
            {
                if (OrganicAgricultureConductRightType == RightType.None)
                    return RightType.None;
                else
                    return RightType.ReadWrite;
            }
        }

        /// <summary>
        /// Hidden when the conduct is not managed; otherwise the value is shown read-only, while
        /// the label above is ReadWrite.
        /// </summary>
        public static RightType PACTabOrganicAgricultureConductValueRightType
        {
            get
            {
                if (OrganicAgricultureConductRightType == RightType.None)
                    return RightType.None;
                else
                    return RightType.Read;
            }
        }

        /// <summary>
        /// Clears the associated-specification link on any loaded plot whose link points to a
        /// deleted plot. SetValueWithoutEdit writes the value without opening an edit on the PAC.
        /// Plots with no PlotPAC or no link are skipped.
        /// </summary>
        private void DeletePACAssociatedPlotSpecifications(List<Guid> deletedPlotIds)
        {
            foreach (InputPlot.PlotView plot in CurrentItems)
            {
                if (plot.PlotPAC != null && plot.PlotPAC.PACAssociatedPlotSpecificationId != null && deletedPlotIds.Contains((Guid)plot.PlotPAC.PACAssociatedPlotSpecificationId))
                    plot.PlotPAC.SetValueWithoutEdit(InputPlot.PlotPACView.PACAssociatedPlotSpecificationIdProperty, null);
            }
        }

        /// <summary>
        /// Re-points links from any of the old plot ids to newPlotId. A null newPlotId clears those
        /// links instead.
        /// </summary>
        private void UpdatePACAssociatedPlotSpecifications(List<Guid> oldPlotIds, Guid? newPlotId)
        {
            foreach (InputPlot.PlotView plot in CurrentItems)
            {
                if (plot.PlotPAC != null && plot.PlotPAC.PACAssociatedPlotSpecificationId != null && oldPlotIds.Contains(plot.PlotPAC.PACAssociatedPlotSpecificationId.Value))
                    plot.PlotPAC.SetValueWithoutEdit(InputPlot.PlotPACView.PACAssociatedPlotSpecificationIdProperty, newPlotId);
            }
        }

        /// <summary>
        /// Only main plots keep PAC data. A main plot gets a PlotPAC if it has none, is put into
        /// edit, and takes its PACCropId from the new crop, or null if the crop has none. Any other
        /// plot kind has its PlotPAC set to null.
        /// </summary>
        private void InitPACCrop(InputPlot.PlotView plot, LookupCrop newCrop)
        {
            if (plot.PlotCrop.PVPlotKind == PVPlotKinds.Main)
            {
                if (plot.PlotPAC == null)
                    InitPlotPAC(plot);

                plot.PlotPAC.BeginEdit();

                if (newCrop.PACCropId != null)
                {
                    // Loads the referenced PAC crop through the lookup provider before the id is
                    // assigned; the returned entities are not used here.
                    this.LookupPACCropDataProvider.GetEntities(new LookupPACCropFilter() { LoadingLevel = Common.LoadingLevel.EditableEntity, IdsToLoad = new HashSet<Guid>() { (Guid)newCrop.PACCropId } });

                    plot.PlotPAC.PACCropId = newCrop.PACCropId;
                }
                else
                    plot.PlotPAC.PACCropId = null;
            }
            else
                plot.SetValueWithoutEdit(InputPlot.PlotView.PlotPACProperty, (PlotPAC)null);
        }

        /// <summary>
        /// Replaces the plot's PlotPAC with a new instance and sets its defaults: every flag false,
        /// SeedDestination NotDefined, SIEBorderLength null and PRVCommitment empty. The new
        /// PlotPAC is left in edit, so the caller has to end or cancel that edit.
        /// </summary>
        public static void InitPlotPAC(InputPlot.PlotView plot)
        {
            plot.SetValueWithoutEdit(InputPlot.PlotView.PlotPACProperty, new PlotPAC());
            plot.PlotPAC.BeginEdit();
            plot.PlotPAC.IsSeedDestination = false;
            plot.PlotPAC.IsOrganicFarmingManaged = false;
            plot.PlotPAC.IsOrganicMarketManaged = false;
            plot.PlotPAC.IsAnnualCropsManaged = false;
            plot.PlotPAC.MAECTarget1 = false;
            plot.PlotPAC.MAECTarget2 = false;
            plot.PlotPAC.MAECTarget3 = false;
            plot.PlotPAC.SeedDestination = SeedDestination.NotDefined;
            plot.PlotPAC.SIEBorderLength = null;
            plot.PlotPAC.IsGrassSystemMeasureTargetArea = false;
            plot.PlotPAC.PRVCommitment = string.Empty; 
            plot.PlotPAC.IsCertifiedSeed = false;
            plot.PlotPAC.IsFarmerSeed = false;
            plot.PlotPAC.IsUnderCoverAllYearCultivated = false;
            plot.PlotPAC.IsUnderCoverPartYearCultivated = false;
            plot.PlotPAC.IsUnderForestCover = false;
            plot.PlotPAC.IsCropForDehydratation = false;
            plot.PlotPAC.MandatoryReimplantation = false;
            plot.PlotPAC.IsUkraineExemption = false;
            plot.PlotPAC.IsDeclaredAsIAE = false;
            plot.PlotPAC.NonUseOfPhyto = false;
        }

        /// <summary>
        /// Editable whenever function "239" has any right other than None; otherwise hidden.
        /// </summary>
        public static RightType AdditionalInfoTabItemRightType
        {
            get
            {
                if (FunctionManager.Instance.GetFunction("239").RightType != RightType.None)
                    return RightType.ReadWrite;
                return RightType.None;
            }
        }

        public ViewCommand OpenActionDiaryCommand { get { return GetValue(OpenActionDiaryCommandProperty); } }
        /// <summary>
        /// Opens the action form with a new filter built from the module's default filter, taking
        /// the farms, harvest year and farm groups.
        /// </summary>
        private static void OpenActionDiaryCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e)
        {
            DefaultFilterSettings defaultFilter = new DefaultFilterSettings()
            {
                FarmIds = e.EntityView.DefaultFilter.FarmIds,
                HarvestYearId = e.EntityView.DefaultFilter.HarvestYearId,
                FarmGroupIds = e.EntityView.DefaultFilter.FarmGroupIds,
            };

            InputActionFormProxy.Instance.Show(defaultFilter);
        }

        public ViewCommand PlotCockpitCommand { get { return GetValue(PlotCockpitCommandProperty); } }
        /// <summary>
        /// Passes PlotFilter.Clone() rather than the module's own filter instance.
        /// </summary>
        private static void PlotCockpitCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e)
        {
            PlotSynthesisFormProxy.Instance.Show(e.EntityView.PlotFilter.Clone());
        }

        public ViewCommand PERCockpitCommand { get { return GetValue(PERCockpitCommandProperty); } }
        /// <summary>
        /// Opens the PER synthesis form without passing a filter.
        /// </summary>
        private static void PERCockpitCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e)
        {
            PERSynthesisFormProxy.Instance.Show();
        }

        public ViewCommand LoadObjectiveYieldCalculatorCommand { get { return GetValue(LoadObjectiveYieldCalculatorCommandProperty); } }
    }
}
