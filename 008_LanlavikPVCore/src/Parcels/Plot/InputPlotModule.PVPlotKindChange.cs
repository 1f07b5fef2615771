/*
 * Handles changes to a plot's PV plot kind in the plot editing module. A changing handler checks
 * each proposed kind and can cancel it. A changed handler reorders map geometry and, when a
 * secondary plot becomes main, swaps roles with the old main through SwitchSecondaryMainCrop. That
 * swap sets IsPVPlotKindChanging around its own kind assignments so the changing handler lets them
 * through; it then moves PAC data, associations, next crop and MainPlotId to the new main, and
 * records affected plots loaded from the service in _additionalModifiedPlots. Selection changes
 * keep per-kind counters, and defaults for a new plot come from BeforeInitDefaultValues, applied
 * in PlotViewInstance_SetDefaultValues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Core.UIEntityForm;
using System.Runtime.InteropServices;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.List.ZNT;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Module for the InputPlot editing
    /// </summary>
    public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, InputPlot.PlotView>, IEnvironmentInfo, Action.IActionModal<InputPlotModule, Common.Parcels.Plot.Plot, InputPlot.PlotView>
    {
        /// <summary>
        /// Set while the module itself switches the kinds of a main and a secondary plot (the kind change checks are
        /// then skipped).
        /// </summary>
        private bool IsPVPlotKindChanging { get; set; }

        /// <summary>
        /// Checks a proposed kind before it is applied; setting e.CancelValue keeps the current
        /// kind, and returning without setting it lets the proposed kind through.
        /// </summary>
        private void PVPlotKindIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<PlotCrop, InputPlot.PlotCropView, int?> e)
        {
            //#136980 - Changement de logique pour ne pas prendre de risque
            if (IsMerging || e.CurrentValue == (int)PVPlotKinds.EnvironmentArea || e.ProposedValue == (int)PVPlotKinds.EnvironmentArea)
            {
                // Merges, and any change to or from EnvironmentArea, pass through with no dialog
                // and no cancel.
                return;
            }

            // A plot that is still being added must first pass the default save; a failed save
            // marks the event handled, and the next check ends the handler there.
            if ((e.EntityView.ParentView as InputPlot.PlotView).IsAdding)
            {
                e.Handled = !Manager.SaveExecutedDefault(this);
            }
            if (e.Handled)
            {
                return;
            }

            // The crop view is put into edit before the internal-switch and no-change exits, so
            // those paths also leave it editing.
            if (!e.EntityView.IsEditing)
            {
                e.EntityView.BeginEdit();
            }

            // Without this exit, SwitchSecondaryMainCrop setting the old main to Secondary would
            // be cancelled by the rule below.
            if (IsPVPlotKindChanging)
            {
                return;
            }

            if (e.ProposedValue == e.CurrentValue)
            {
                return;
            }

            // From here only a promotion to Main can be accepted; any other change, such as Main
            // to Secondary or Secondary to Additional, is cancelled.
            if (e.ProposedValue != (int)PVPlotKinds.Main)
            {
                e.CancelValue = true;
            }
            else
            {
                // Takes the surface of the first plot marked Main among the current main and
                // secondary plots.
                decimal mainSurface = CurrentMainAndSecondaryPlots.Cast<InputPlot.PlotView>()
                    .Where(plot => plot.PlotCrop.PVPlotKind == PVPlotKinds.Main)
                    .Select(plot => plot.PlotSurfaces.Surface.Value).First();
                // The candidate must have at least the main plot's surface. For example, a main of
                // 12.5 against a current item of 10 shows the error and cancels, while equal
                // surfaces pass. A null surface on the current item compares false and passes.
                if (mainSurface > CurrentItems.CurrentItem.PlotSurfaces.Surface)
                {
                    DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.MainFieldChangeError"), System.Windows.MessageBoxButton.OK);
                    e.CancelValue = true;
                    return;
                }

                bool result;
                // The confirmation text names the crop only when the current item has one; in both
                // cases any answer other than OK cancels the change.
                if (GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.PlotCrop.CropId))
                {
                    result = DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.ConfirmMainFieldChangeWithoutCrop", CurrentItems.CurrentItem.PlotDescription.Name)) == System.Windows.MessageBoxResult.OK;
                }
                else
                {
                    result = DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.ConfirmMainFieldChange", CurrentItems.CurrentItem.PlotDescription.Name, CurrentItems.CurrentItem.PlotCrop.CropName)) == System.Windows.MessageBoxResult.OK;
                }
                if (!result)
                {
                    e.CancelValue = true;
                }
            }
        }

        /// <summary>
        /// Runs after a kind has been applied: e.CurrentValue is the new kind and e.OldValue the
        /// previous one.
        /// </summary>
        private void PVPlotKindIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotCrop, InputPlot.PlotCropView, int?> e)
        {
            if (MapEngine != null)
            {
                // A plot that becomes EnvironmentArea is sent to the back of the sheet's drawing
                // order, and a plot leaving that kind is brought to the front; this only happens
                // when a map engine exists.
                if (e.CurrentValue.Value == (int)PVPlotKinds.EnvironmentArea)
                {
                    ToolManager.GeometryOrder.MoveBack(MapCategorySheetView.SheetId, new List<Guid> { (e.EntityView.ParentView as InputPlot.PlotView).MapObjectId });
                }
                else if (e.OldValue.Value == (int)PVPlotKinds.EnvironmentArea)
                {
                    ToolManager.GeometryOrder.MoveFront(MapCategorySheetView.SheetId, new List<Guid> { (e.EntityView.ParentView as InputPlot.PlotView).MapObjectId });

                }
            }

            //#136980 _BUG - Plante sur ajout parcelle associée
            if (e.OldValue.GetValueOrDefault() == (int)PVPlotKinds.Secondary)
            {
                // Only Secondary to Main starts the swap. The old main is the other plot still
                // marked Main, and newMain is excluded because it already carries Main here.
                // _currentMainPlotId is updated first so that new secondary plots take their
                // defaults from the new main.
                if (e.CurrentValue.GetValueOrDefault() == (int)PVPlotKinds.Main)
                {
                    InputPlot.PlotView newMain = e.EntityView.ParentView as InputPlot.PlotView;
                    InputPlot.PlotView oldMain = (CurrentPlots.Cast<InputPlot.PlotView>().FirstOrDefault(item => item.PlotCrop.PVPlotKind == PVPlotKinds.Main && item != newMain));
                    _currentMainPlotId = newMain.Id;
                    SwitchSecondaryMainCrop(oldMain, newMain);
                }
            }

            if (!IsMerging)
            {
                /*#136860 - Dans certains cas, la règle n'est pas appliquée, il faut relancer le calcul sur changement de surface*/
                UpdateDeleteSecondaryPlotRightType(PlotSettings);
            }

            // Map objects are reordered around the main plot id held on the crop view, and the
            // selection counters are refreshed after every kind change.
            OrderPlotMapObjects(e.EntityView.MainPlotId);

            UpdateSelectedPlotCount();
        }

        /// <summary>
        /// Moves the main role from oldMain to newMain. The crop and description views of every
        /// current plot enter edit first, so the kind, next-crop and MainPlotId assignments below
        /// are recorded as edits.
        /// </summary>
        private void SwitchSecondaryMainCrop(InputPlot.PlotView oldMain, InputPlot.PlotView newMain)
        {
            foreach (InputPlot.PlotView plot in CurrentPlots)
            {
                plot.PlotCrop.BeginEdit();
                plot.PlotDescription.BeginEdit();
            }
            /*on switch les types*/
            IsPVPlotKindChanging = true;
            // While the flag is set the changing handler returns before its rules, and clearing it
            // right after restores the checks for user changes. Setting oldMain to Secondary also
            // reaches the changed handler, but its old value there is Main, so no second swap
            // starts.
            newMain.PlotCrop.PVPlotKindId = (int)PVPlotKinds.Main;
            oldMain.PlotCrop.PVPlotKindId = (int)PVPlotKinds.Secondary;
            IsPVPlotKindChanging = false;

            /*on permute les PAC*/
            _plotPACIdsToDelete.Add(oldMain.Id);

            // The old main's PAC is queued for deletion and cleared without opening an edit. The
            // new main is taken off the delete queue, gets a fresh PAC, and has it filled from its
            // crop when a crop is set.
            oldMain.SetValueWithoutEdit(InputPlot.PlotView.PlotPACProperty, (PlotPAC)null);
            _plotPACIdsToDelete.Remove(newMain.Id);
            InitPlotPAC(newMain);

            if (!GuidHelper.IsNullOrEmpty(newMain.PlotCrop.CropId))
            {
                Lanlavik.PV.Common.List.Crop.LookupCrop crop = LookupCropDataProvider.GetEntity(newMain.PlotCrop.CropId.Value);
                InitPACCrop(newMain, crop);
            }

            //Si secondaire associée à 0 autres, le PAC de la secondaire est null
            List<Guid> associatedPlotViewIds = CurrentItems.Where(item => item.PlotPAC != null && item.PlotPAC.PACAssociatedPlotSpecificationId == oldMain.Id).Select(item => item.Id).ToList();
            // Current plots whose PAC points at the old main are re-pointed to the new main, and
            // their ids are kept so the service load below skips them.
            foreach (Guid id in associatedPlotViewIds)
            {
                InputPlot.PlotView plotView = GetPlotView(id);
                plotView.PlotPAC.BeginEdit();
                plotView.PlotPAC.PACAssociatedPlotSpecificationId = newMain.Id;
            }

            //Si vaut oldMain, on remplace l'id
            if (oldMain.PlotDescription.IsletId.HasValue)
            {
                // When the old main has an islet, every plot of that islet is loaded from the
                // service at simple level with no threshold. Each loaded plot with any associated
                // id, other than those already handled above, is re-pointed to the new main.
                PlotFilter plotFilter = new PlotFilter();
                plotFilter.LoadingLevel = LoadingLevel.Simple;
                plotFilter.IsletIds = new List<Guid>() { oldMain.PlotDescription.IsletId.Value };
                plotFilter.RespectThreshold = false;
                Lanlavik.Data.BusinessResult<List<Common.Parcels.Plot.Plot>> load_result = ServiceProviderHelper<IInputPlotService>.Instance
                        .Load(plotFilter, GetLoadInfoLevels());
                if (CheckBusinessResult(load_result))
                {
                    load_result.Value.RemoveAll(item => associatedPlotViewIds.Contains(item.Id));
                    foreach (Common.Parcels.Plot.Plot plotpac in load_result.Value.Where(item => item.PlotPAC != null && item.PlotPAC.PACAssociatedPlotSpecificationId.HasValue))
                    {
                        // A plot already held in _additionalModifiedPlots is updated on the stored
                        // instance, so earlier changes are kept and the key is not added twice;
                        // other plots are added with the new id.
                        if (_additionalModifiedPlots.ContainsKey(plotpac.Id))
                        {
                            _additionalModifiedPlots[plotpac.Id].PlotPAC.PACAssociatedPlotSpecificationId = newMain.Id;
                        }
                        else
                        {
                            plotpac.PlotPAC.PACAssociatedPlotSpecificationId = newMain.Id;
                            _additionalModifiedPlots.Add(plotpac.Id, plotpac);
                        }
                    }
                }
            }

            //Intercultures
            newMain.PlotCrop.NextCropId = oldMain.PlotCrop.NextCropId;
            // The next crop moves to the new main and is cleared on the old one, so only the main
            // plot carries it.
            oldMain.PlotCrop.NextCropId = null;

            
            /*Bug #244056 : [PVB][Mobile] Observation manquante de type Situation parcellaire 
             * en mobile, visible en bureau*/
            foreach (InputPlot.PlotView item in CurrentPlots)
            {
                // Every current plot, the two swapped ones included, now refers to the new main.
                item.PlotCrop.MainPlotId = newMain.Id;
            }
        }

        /// <summary>
        /// Keeps one selected-plot counter each for Main, Secondary and Additional plots (the last
        /// in _countPreviousPlotSelected). Each toggle adds or removes one according to the plot's
        /// kind at that moment. For example, selecting two secondaries and then deselecting one
        /// leaves the secondary count at 1. Plots without a crop view and EnvironmentArea plots are
        /// not counted.
        /// </summary>
        private void IsSelectedProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Parcels.Plot.Plot, EntityViewBase<Common.Parcels.Plot.Plot>, bool> e)
        {
            var view = (InputPlot.PlotView)e.EntityView;
            if (view.PlotCrop == null)
                return;

            if (view.IsSelected && view.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Main)
            {
                _countMainPlotSelected += 1;
            }
            else if (!view.IsSelected && view.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Main)
            {
                _countMainPlotSelected -= 1;
            }

            if (view.IsSelected && view.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Secondary)
            {
                _countSecondaryPlotSelected += 1;
            }
            else if (!view.IsSelected && view.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Secondary)
            {
                _countSecondaryPlotSelected -= 1;
            }

            if (view.IsSelected && view.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Additional)
            {
                _countPreviousPlotSelected += 1;
            }
            else if (!view.IsSelected && view.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Additional)
            {
                _countPreviousPlotSelected -= 1;
            }
        }

        /// <summary>
        /// Sets defaults on a new plot. When no harvest year is found, or for kinds other than Main
        /// and EnvironmentArea, the event is marked handled and the rule is not run here. For those
        /// other kinds, BeforeInitDefaultValues has already applied it.
        /// </summary>
        private void PlotViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Common.Parcels.Plot.Plot, InputPlot.PlotView> e)
        {
            PlotRule rule = new Parcels.Plot.PlotRule();
            InitPlotParameters parameters = BeforeInitDefaultValues(e.NewEntity);

            bool handled = false;
            if (parameters.HarvestYear == 0 || parameters.IsOtherPlot)
            {
                handled = true;
            }
            else
            {
                rule.InitializeDefaultValues(e.NewEntity, parameters);

                // Default dates are computed only for Main and EnvironmentArea plots.
                if (parameters.PVPlotKind == PVPlotKinds.Main || parameters.PVPlotKind == PVPlotKinds.EnvironmentArea)
                {
                    /*on calcule les dates par défaut*/
                    PlotDateCalculator plotdatecalculator = new PlotDateCalculator(this);
                    plotdatecalculator.Execute(e.NewEntity);
                }
            }

            // The surface unit is set in every case, handled or not.
            SetPlotSurfacesUnit(e.EntityView);

            e.Handled = handled;
        }

        /// <summary>
        /// Copies the configured plot-surface unit and its number of decimals onto the plot's
        /// surfaces; when no unit is configured, the plot keeps its current values.
        /// </summary>
        private void SetPlotSurfacesUnit(InputPlot.PlotView plot)
        {
            Common.List.Unit.PlotKindSurfaceUnit plotSurfaceUnit = ParcelRule.GetPlotKindSurfaceUnit(UnitSettings, PlotKindSurfaceUnitType.PlotSurface);
            if (plotSurfaceUnit == null)
                return;

            plot.PlotSurfaces.PlotSurfaceUnitDecimalNumber = plotSurfaceUnit.DecimalNumber;

            plot.PlotSurfaces.PlotSurfaceUnit = InstanceFor<List.Unit.LookupUnitDataProvider>(List.Unit.LookupUnitDataProvider.ApplicationDescription).GetEntity(plotSurfaceUnit.UnitId);

        }

        /// <summary>
        /// Builds the parameters for a new plot of kind PVPlotKindToAdd from filter settings,
        /// function rights, unit settings, SPE and ZNT kinds and, for kinds other than Main and
        /// EnvironmentArea, from the current main plot. The generated id becomes the MainPlotId of
        /// Main and EnvironmentArea plots.
        /// </summary>
        private InitPlotParameters BeforeInitDefaultValues(Common.Parcels.Plot.Plot plot)
        {
            InitPlotParameters parameters = new Parcels.Plot.InitPlotParameters();

            parameters.Id = Guid.NewGuid();
            // Pour savoir s'il s'agit d'une parcelle autre
            parameters.IsOtherPlot = false;
            // Attribute the first farm of the list
            parameters.FarmId = DefaultFilterSettingsHelper.GetDefaultFarmId((PlotFilter).DefaultFilterSettings);

            // Attribute the default harvest year
            int harvestYear = this.LookupHarvestYearDataProvider.GetEntity(PlotFilter.DefaultFilterSettings.HarvestYearId).YearId;
            // A HarvestYear of 0 makes the SetDefaultValues handler skip the rule and the date
            // calculation.
            parameters.HarvestYearId = PlotFilter.DefaultFilterSettings.HarvestYearId;
            parameters.HarvestYear = harvestYear;

            // Hautes Valeurs Environnementales activée
            Lanlavik.Rights.Function functionHVE = Windows.Rights.FunctionManager.Instance.GetFunction("183");
            // Each optional feature here is on only when its function is found and its right type
            // is not None.
            parameters.SpecificAreaKind = null;
            if (functionHVE != null && functionHVE.RightType != Lanlavik.Rights.RightType.None)
            {
                parameters.SpecificAreaKind = Common.Parcels.Plot.SpecificAreaKind.HVE;
            }

            // PAC Managed
            parameters.IsPACManaged = (Windows.Rights.FunctionManager.Instance.GetFunction("138") != null && Windows.Rights.FunctionManager.Instance.GetFunction("138").RightType != Lanlavik.Rights.RightType.None);

            // PER Managed
            parameters.IsPERManaged = (Windows.Rights.FunctionManager.Instance.GetFunction("275") != null && Windows.Rights.FunctionManager.Instance.GetFunction("275").RightType != Lanlavik.Rights.RightType.None);

            //Gestion des cycles de culture
            parameters.HaveCropCyle = Windows.Rights.FunctionManager.Instance.GetFunction("305") != null && Windows.Rights.FunctionManager.Instance.GetFunction("305").RightType != (Lanlavik.Rights.RightType.None) && PVPlotKindToAdd != PVPlotKinds.EnvironmentArea;

            //Gestion des Sites IC Activée
            parameters.IsSIEXManaged = (Progiciel.ServiceModel.ClientContext.Current.InstalledLicence.Country == Resources.CountryCode.FR.ToString());

            // Attribute CityId
            parameters.CityId = GetCityId(parameters.FarmId.Value, String.Empty);

            // Attribute ImageCropId
            parameters.ImageId = GetCropImageId(parameters.PVPlotKind);

            // Attribute plot kind
            parameters.PVPlotKind = PVPlotKindToAdd;

            //Attribute surfacekind
            Common.List.Unit.PlotKindSurfaceUnit plotSurfaceUnit = ParcelRule.GetPlotKindSurfaceUnit(UnitSettings, PlotKindSurfaceUnitType.PlotSurface);
            if (plotSurfaceUnit != null)
            {
                parameters.SurfaceUnitId = plotSurfaceUnit.UnitId;
            }

            // sortOrder numbers the SPE surfaces from 1 and also picks the setting used for
            // IsManaged. The first kind takes IsSPEManureManaged, the second
            // IsSPELiquidManureManaged and the third IsSPEOtherManaged; any further kind gets 0.
            int sortOrder = 1;

            // #133248 - EA Plan d épandage IGP - Spreading Surface default value 
            BusinessResult busResult;
            // SPE kinds are loaded once and cached in _sPEKinds. A load that leaves the cache null
            // is reported, and the next new plot tries again.
            if (_sPEKinds == null)
            {
                _sPEKinds = ServiceProviderHelper<IInputPlotService>.Instance.LoadSPEKinds(out busResult);
                this.CheckBusinessResult(busResult);
            }
            parameters.SPESpreadingSurfaces = new SPESpreadingSurfaceCollection();
            if (_sPEKinds != null)
            {
                foreach (SPEKind speKind in _sPEKinds)
                {
                    PlotSPESpreadingSurface plotSPESpreadingSurface = new PlotSPESpreadingSurface();
                    plotSPESpreadingSurface.SPEKindName = speKind.Name;
                    plotSPESpreadingSurface.Order = sortOrder;
                    switch (sortOrder)
                    {
                        case 1:
                            plotSPESpreadingSurface.IsManaged = PlotSettings.IsSPEManureManaged;
                            break;
                        case 2:
                            plotSPESpreadingSurface.IsManaged = PlotSettings.IsSPELiquidManureManaged;
                            break;
                        case 3:
                            plotSPESpreadingSurface.IsManaged = PlotSettings.IsSPEOtherManaged;
                            break;
                        default:
                            plotSPESpreadingSurface.IsManaged = 0;
                            break;
                    }
                    sortOrder += 1;
                    parameters.SPESpreadingSurfaces.Add(plotSPESpreadingSurface);
                }
            }

            //#133248 - EA Plan d épandage IGP - #133390 - ZNT  default value 
            parameters.PlotZNTSpreadingSurfaces = new Common.Parcels.Plot.PlotZNTSpreadingSurfaceCollection();
            // Adds one ZNT surface for each visible ZNT kind, ordered by the kind's Order.
            foreach (var zntkind in InstanceFor<ZntKindDataProvider>(ZntKindDataProvider.Description).Content.Values.Where(item => item.IsVisible).OrderBy(item => item.Order))
            {
                PlotZNTSpreadingSurface item = new PlotZNTSpreadingSurface();
                item.ZNTKindId = zntkind.Id;
                item.Order = zntkind.Order;
                item.Name = zntkind.Name;
                parameters.PlotZNTSpreadingSurfaces.Add(item);
            }

            // For Main and EnvironmentArea plots, a filter with exactly one farm sets the farm.
            // Its city is looked up again unless the farm id is empty, and the plot becomes its
            // own main.
            if (parameters.PVPlotKind == PVPlotKinds.Main || parameters.PVPlotKind == PVPlotKinds.EnvironmentArea)
            {
                if (PlotFilter.DefaultFilterSettings.FarmIds.Count == 1)
                {
                    parameters.FarmId = PlotFilter.DefaultFilterSettings.FarmIds.First();
                    if (!GuidHelper.IsEqual(parameters.FarmId, Guid.Empty))
                    {
                        parameters.CityId = this.GetCityId(parameters.FarmId.Value, "");
                    }
                }
                parameters.MainPlotId = parameters.Id; //Ajout et sélection parcelle principale
            }
            else
            {
                //Default value when it's a secondary plot kind
                parameters.MainPlotId = _currentMainPlotId;

                //Recuperation de la parcelle principale associee
                InputPlot.PlotView mainPlot = GetMainPlot();

                // Other kinds take their values from the current main plot: its farm, its SPE and
                // ZNT spreading surfaces copied by position, its ZNT reductions and its drainage.
                parameters.FarmId = mainPlot.PlotDescription.FarmId;
                if (parameters.SPESpreadingSurfaces != null)
                //#133248 - EA Plan d épandage IGP - attribution des valeurs parcelle principale si existante #133248
                {
                    for (int index = 0; index < mainPlot.PlotSurfaces.PlotSPESpreadingSurfaces.Count; index++)
                    {
                        parameters.SPESpreadingSurfaces[index].SpreadingSurface = mainPlot.PlotSurfaces.PlotSPESpreadingSurfaces[index].SpreadingSurface.Value;
                    }

                }
                if (parameters.PlotZNTSpreadingSurfaces != null)
                {
                    for (int index = 0; index < mainPlot.PlotSurfaces.PlotZNTSpreadingSurfaces.Count; index++)
                    {
                        parameters.PlotZNTSpreadingSurfaces[index].SpreadingSurface = mainPlot.PlotSurfaces.PlotZNTSpreadingSurfaces[index].SpreadingSurface.Value;
                    }
                }

                if (mainPlot.PlotSurfaces != null)
                {
                    parameters.ZntReductionAqua = mainPlot.PlotSurfaces.ZntReductionAqua;
                    parameters.ZntReductionResident = mainPlot.PlotSurfaces.ZntReductionResident;
                }

                //Parcelle secondaire ==> binarisation (#109411)
                if (parameters.PVPlotKind == PVPlotKinds.Secondary)
                {

                    // For a Secondary plot, the main plot's cadastral plots are loaded and then
                    // copied only when there is at least one.
                    LoadPlotCadastralPlots(mainPlot);
                    //Jusqu'à ce que l'on permettes la sélection de plusieurs Ra pour une même primcip
                    if (mainPlot?.PlotCadastralPlots?.Count > 0)
                    {
                        parameters.PlotCadastralPlots = mainPlot.PlotCadastralPlots.Select(item => item.UpdatingEntity).ToList();
                    }
                }

                if (mainPlot.PlotDescription != null)
                {
                    if (mainPlot.PlotDescription.IsDrained.HasValue)
                    {
                        parameters.IsDrained = mainPlot.PlotDescription.IsDrained.Value;
                    }
                }
                // For these kinds the rule is applied here, and the plot is then set up as an
                // other plot. IsOtherPlot makes the SetDefaultValues handler skip a second
                // application.
                new PlotRule().InitializeDefaultValues(plot, parameters);

                // Pour savoir s'il s'agit d'une parcelle autre
                parameters.IsOtherPlot = true;
                InitializeOtherPlot(plot, PVPlotKindToAdd);
            }
            return parameters;
        }
    }
}
