/*
 * Derives secondary, intra and trace plots from the current main plot and keeps their map geometry
 * tied to it, while also checking map edits and routing map tools to the right handler. New plots
 * copy the main plot's geometry and descriptive fields. When the list has the main-plot sort,
 * repeated fields shared with the main plot are masked. Map edits are refused for selected trace
 * and intra plots. Before an edit, BeforeModifyMapObject records in _secondaryPlotToUpdateIds
 * which secondary plots still share their main plot's shape. AfterModifyMapObject then copies the
 * edited main geometry onto those plots and onto intra plots, and draws them behind the main plot.
 * New map objects get their islet and city, and Validate, Cancel and the sidebar title go to the
 * overlap-correction or islet-extension sub-module when one is active.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class InputPlotModule : PVModule<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView>
    {
        /// <summary>
        /// Initializes a secondary, intra or trace plot from the current main plot.
        /// </summary>
        private void InitializeOtherPlot(Lanlavik.PV.Common.Parcels.Plot.Plot newPlot, PVPlotKinds pvPlotKinds)
        {
            // The kind id is the kind's string value converted to an int. Convert.ToInt32 throws
            // if that string is not numeric.
            newPlot.PlotCrop.PVPlotKindId = Convert.ToInt32(EnumHelperPV.StringValueOf(pvPlotKinds), CultureInfo.CurrentCulture);
            // Links the new plot to _currentMainPlotId, which must already name the main plot that
            // GetMainPlot returns, since every copied field below comes from it.
            newPlot.PlotCrop.MainPlotId = _currentMainPlotId;
            PlotView mainPlot = GetMainPlot();

            // Trace plots never get a map object. Other kinds get one only when the main plot has
            // geometry.
            if (mainPlot.MapObjectId != Guid.Empty && pvPlotKinds != PVPlotKinds.Trace)
            {
                // A fresh id lets the copied shape exist as a separate map object beside the main
                // plot's one, rather than replacing it.
                newPlot.MapObjectId = Guid.NewGuid();
                if (MapEngine != null)
                {
                    // The main geometry is fetched, its Id is retargeted, and it is reloaded,
                    // which adds a same-shaped copy. If no geometry is found, the plot keeps its
                    // new MapObjectId but nothing is loaded on the map.
                    GeoObject geoObject = ToolManager.IO.GetGeometry(MapCategorySheetView.SheetId, mainPlot.MapObjectId);
                    if (geoObject != null)
                    {
                        geoObject.Id = newPlot.MapObjectId;
                        ToolManager.IO.LoadGeometry(MapCategorySheetView.SheetId, geoObject);
                        // Ordering runs right after loading so the copy is drawn behind the main
                        // plot.
                        OrderPlotMapObjects(mainPlot);
                    }

                    if (pvPlotKinds == PVPlotKinds.SecondaryPlot)
                    {
                        // First() requires the sheet business kind to list an object kind of
                        // SecondaryPlot; it throws InvalidOperationException otherwise.
                        newPlot.ObjectBusinessKindId = MapCategorySheetView.LookupSheet.SheetBusinessKind.ObjectBusinessKinds
                            .Where(item => item.ObjectKind == ObjectKind.SecondaryPlot)
                            .Select(item => item.Id)
                            .First();
                    }

                    if (pvPlotKinds == PVPlotKinds.IntraPlot)
                    {
                        // The same lookup as above, for IntraPlot; it throws in the same way if no
                        // such entry exists.
                        newPlot.ObjectBusinessKindId = MapCategorySheetView.LookupSheet.SheetBusinessKind.ObjectBusinessKinds
                            .Where(item => item.ObjectKind == ObjectKind.IntraPlot)
                            .Select(item => item.Id)
                            .First();
                    }
                }
            }

            // Descriptive fields are copied only when the new plot has a description part.
            if (newPlot.PlotDescription != null)
            {
                newPlot.PlotDescription.FarmId = mainPlot.PlotDescription.FarmId;
                newPlot.PlotDescription.IsletId = mainPlot.PlotDescription.IsletId;
                newPlot.PlotDescription.BlockNumber = mainPlot.PlotDescription.BlockNumber;
                newPlot.PlotDescription.CityId = mainPlot.PlotDescription.CityId;
                newPlot.PlotDescription.Name = mainPlot.PlotDescription.Name;
                newPlot.PlotDescription.SoilAnalysisId = mainPlot.PlotDescription.SoilAnalysisId;
                newPlot.PlotDescription.SoilKindId = mainPlot.PlotDescription.SoilKindId;
                newPlot.PlotDescription.PreviousPlotId = mainPlot.PlotDescription.PreviousPlotId;

                // The sensitive-area flag is copied only for non-trace plots, and only when the
                // main plot's flag is set. A null flag leaves the new plot's value untouched.
                if (mainPlot.PlotDescription.IsSensitiveArea.HasValue && pvPlotKinds != PVPlotKinds.Trace)
                {
                    newPlot.PlotDescription.IsSensitiveArea = mainPlot.PlotDescription.IsSensitiveArea.Value;
                }

                // Only secondary plots inherit the organic agriculture conduct.
                if (pvPlotKinds == PVPlotKinds.SecondaryPlot)
                {
                    newPlot.PlotDescription.OrganicAgricultureConductId = mainPlot.PlotDescription.OrganicAgricultureConductId;
                }

                // The water point and specific-area fields are copied only for secondary plots,
                // and only when the right type for function "183" is not none.
                if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "183") && pvPlotKinds == PVPlotKinds.SecondaryPlot)
                {
                    newPlot.PlotDescription.SpecificAreaKindId = mainPlot.PlotDescription.SpecificAreaKindId;
                    newPlot.PlotDescription.WaterPointDistance = mainPlot.PlotDescription.WaterPointDistance;
                    newPlot.PlotDescription.WaterPointName = mainPlot.PlotDescription.WaterPointName;
                    newPlot.PlotDescription.IsWaterPointIncluded = mainPlot.PlotDescription.IsWaterPointIncluded;
                }
            }

            if (newPlot.PlotSurfaces != null)
            {
                // Surface.Value throws if the main plot's surface is null.
                newPlot.PlotSurfaces.Surface = mainPlot.PlotSurfaces.Surface.Value;
                newPlot.PlotSurfaces.PlanSurface = mainPlot.PlotSurfaces.PlanSurface;
                newPlot.PlotSurfaces.SurfaceUnitId = mainPlot.PlotSurfaces.SurfaceUnitId;
            }

            // The analyses are copied for every kind, trace included, whenever the right type for
            // function "238" is not none.
            if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "238"))
            {
                newPlot.PlotPtAnalysis.LeafAnalysisId = mainPlot.PlotPtAnalysis.LeafAnalysisId;
                newPlot.PlotPtAnalysis.IrrigationWaterAnalysisId = mainPlot.PlotPtAnalysis.IrrigationWaterAnalysisId;
            }

            // Dates are computed last so the calculator works on the fully copied plot.
            new PlotDateCalculator(this).Execute(newPlot);
        }

        /// <summary>
        /// Hides the fields shared with the main plot when the list is sorted by main plot.
        /// </summary>
        public void InitializeVisualCommonData()
        {
            // Nothing changes while the collection is in deferred refresh.
            if (CurrentItems.IsDeferredRefresh)
            {
                return;
            }

            // Unless the exact three-key sort described in IsSortedToMaskCommonData is in place,
            // every row shows its fields.
            if (!IsSortedToMaskCommonData())
            {
                foreach (PlotView plot in CurrentItems)
                {
                    plot.IsCommonFieldsVisible = 1;
                }

                return;
            }

            // previous holds the last visible row before current. A hidden row resets current to
            // previous, so it never becomes the reference. For example, with rows [Main A,
            // Secondary A1, Intra A2], the results are A=1, A1=0 (previous is a visible main with
            // the same MainPlotId) and A2=0 (previous A1 is masked).
            PlotView current = null;
            PlotView previous = null;
            for (int index = 0; index < CurrentItems.FilteredCount; index++)
            {
                // previous advances only after a visible row has been processed.
                if (current != null && previous != current)
                {
                    previous = current;
                }

                current = CurrentItems.GetItemView(index);
                if (!current.IsVisibleInMaster)
                {
                    current = previous;
                    continue;
                }

                // Main plots and the first row always show their fields, even when the first row
                // is a child.
                if (current.PlotCrop.PVPlotKind == PVPlotKinds.MainPlot || index == 0)
                {
                    current.IsCommonFieldsVisible = 1;
                }
                else if (previous != null
                         && current.PlotCrop.MainPlotId == previous.PlotCrop.MainPlotId
                         && ((previous.PlotCrop.PVPlotKind == PVPlotKinds.MainPlot && previous.IsVisibleInMaster) || previous.IsCommonFieldsVisible == 0))
                {
                    current.IsCommonFieldsVisible = 0;
                }
                else
                {
                    current.IsCommonFieldsVisible = 1;
                }
            }
        }

        /// <summary>
        /// At least three sort descriptions are needed. The first must be on the name in either
        /// direction; the second and third must be ascending on main plot id and on plot kind.
        /// Descriptions beyond the third are ignored.
        /// </summary>
        private bool IsSortedToMaskCommonData()
        {
            if (CurrentItems.SortDescriptions.Count < 3)
            {
                return false;
            }

            return CurrentItems.SortDescriptions[0].PropertyName == "PlotDescription.Name"
                   && CurrentItems.SortDescriptions[1] == new SortDescription("PlotCrop.MainPlotId", ListSortDirection.Ascending)
                   && CurrentItems.SortDescriptions[2] == new SortDescription("PlotCrop.PVPlotKind", ListSortDirection.Ascending);
        }

        [DependOn("CurrentItems.CurrentItem.PlotCrop.PVPlotKind")]
        [DependOn("CurrentItems.CurrentPosition")]
        public bool IsCurrentItemTrace
        {
            get
            {
                // Returns false when there is no current item.
                return CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.IsTrace;
            }
        }

        public override MapKind MapKind
        {
            get { return MapKind.Plot; }
        }

        public override LookupUnit SurfaceLookupUnit
        {
            get
            {
                // The unit is resolved lazily and cached. While UnitSettings is null, it stays
                // null and is retried on the next read.
                if (_surfaceLookupUnit == null && UnitSettings != null)
                {
                    Guid unitId = ParcelRule.GetPlotKindSurfaceUnit(UnitSettings, PlotKindSurfaceUnitType.Plot).UnitId;
                    _surfaceLookupUnit = LookupUnitDataProvider.GetEntity(unitId);
                }

                return _surfaceLookupUnit;
            }
        }

        /// <summary>
        /// The first selected trace or intra plot adds a single error and stops the check, without
        /// running the base check. Hole creation and moves get specific messages; any other tool
        /// gets the generic one.
        /// </summary>
        public override void CanModifyGeo(BusinessResult businessResult, MapToolKind mapToolKind)
        {
            foreach (PlotView plot in CurrentItems.Where(item => item.IsSelected))
            {
                if (plot.PlotCrop.PVPlotKind == PVPlotKinds.Trace || plot.PlotCrop.PVPlotKind == PVPlotKinds.IntraPlot)
                {
                    if (mapToolKind == MapToolKind.CreateHole)
                    {
                        businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Error, "Core.Parcels.Plot.InputPlotForm.CreateHoleBadSelection");
                        return;
                    }

                    if (mapToolKind == MapToolKind.MoveGeometry)
                    {
                        businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Error, "Core.Parcels.Plot.InputPlotForm.MoveCartoImpossible");
                        return;
                    }

                    businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Error, "Core.Parcels.Plot.InputPlotForm.ModifCartoImpossible");
                    return;
                }
            }

            base.CanModifyGeo(businessResult, mapToolKind);
        }

        public override void BeforeModifyMapObject(MapToolKind mapToolKind, IEnumerable<IMapObjectView> views)
        {
            // Links are recorded before the edit, so the comparison uses the geometries as they
            // were before modification.
            InitSecondaryPlotToUpdateIds(views.Cast<PlotView>());
            base.BeforeModifyMapObject(mapToolKind, views);
        }

        /// <summary>
        /// Keeps the secondary plots whose geometry equals the one of their modified main plot.
        /// </summary>
        public void InitSecondaryPlotToUpdateIds(IEnumerable<PlotView> views)
        {
            // The list is rebuilt on every call, so ids from an earlier edit never carry over.
            _secondaryPlotToUpdateIds = new List<Guid>();
            List<PlotView> mainPlots = views.Where(item => item.PlotCrop.PVPlotKind == PVPlotKinds.MainPlot).ToList();
            List<Guid> mainPlotIds = mainPlots.Select(item => item.Id).ToList();

            IEnumerable<PlotView> secondaryPlots = CurrentItems.Where(plot =>
                plot.PlotCrop.PVPlotKind == PVPlotKinds.SecondaryPlot && mainPlotIds.Contains(plot.PlotCrop.MainPlotId));

            foreach (PlotView secondaryPlot in secondaryPlots)
            {
                // Secondary plots without a map object have nothing to compare.
                if (secondaryPlot.MapObjectId == Guid.Empty)
                {
                    continue;
                }

                PlotView mainPlot = mainPlots.FirstOrDefault(plot => plot.Id == secondaryPlot.PlotCrop.MainPlotId);
                // Only secondary plots whose geometry strictly equals their main plot's are
                // recorded. Those whose shape differs are left alone when the main plot changes.
                if (mainPlot != null && Compare(secondaryPlot.MapObjectId, mainPlot.MapObjectId))
                {
                    _secondaryPlotToUpdateIds.Add(secondaryPlot.Id);
                }
            }
        }

        private bool Compare(Guid mapObjectId1, Guid mapObjectId2)
        {
            GeoObject geoObject1 = UIMapHelper.GetGeometry(mapObjectId1, MapCategorySheetView.SheetId, PVMapEngine);
            GeoObject geoObject2 = UIMapHelper.GetGeometry(mapObjectId2, MapCategorySheetView.SheetId, PVMapEngine);
            // A missing geometry on either side counts as not equal.
            if (geoObject1 == null || geoObject2 == null)
            {
                return false;
            }

            return GeometryEquals.Strict(geoObject1.Geometry, geoObject2.Geometry);
        }

        public override void AfterModifyMapObject()
        {
            // The spreading surfaces and planting operations are notified with the directly edited
            // plots only. This list is built before linked copies are added to
            // ModifiedMapObjectIds.
            List<PlotView> modifiedPlots = CurrentItems.Where(plot => ModifiedMapObjectIds.Contains(plot.MapObjectId)).ToList();
            _speSpreadingSurface.GeometryModified(modifiedPlots);
            _zntSpreadingSurface.GeometryModified(modifiedPlots);
            PlantingPlotOperations.GeometryModified(modifiedPlots);

            // A null list means BeforeModifyMapObject never ran. The method then returns without
            // calling base.AfterModifyMapObject.
            if (_secondaryPlotToUpdateIds == null)
            {
                return;
            }

            // Every intra plot is a candidate. A secondary plot qualifies only if it was recorded
            // before the edit and was not itself edited. Candidates whose main plot was not
            // modified are skipped below.
            IEnumerable<PlotView> linkedPlots = CurrentItems.Where(plot =>
                plot.PlotCrop.PVPlotKind == PVPlotKinds.IntraPlot
                || (plot.PlotCrop.PVPlotKind == PVPlotKinds.SecondaryPlot
                    && _secondaryPlotToUpdateIds.Contains(plot.Id)
                    && !ModifiedMapObjectIds.Contains(plot.MapObjectId)));

            foreach (PlotView plotLinked in linkedPlots)
            {
                if (plotLinked.MapObjectId == Guid.Empty)
                {
                    continue;
                }

                PlotView mainPlot = modifiedPlots.FirstOrDefault(item => item.Id == plotLinked.PlotCrop.MainPlotId);
                // A linked plot is updated only when its own main plot is among the edited plots
                // and a map engine is present.
                if (mainPlot == null || MapEngine == null)
                {
                    continue;
                }

                Guid sheetId = MapCategorySheetView.SheetId;
                // The edited main geometry is fetched again for each linked plot and retargeted to
                // that plot's map object id.
                GeoObject geoObject = ToolManager.IO.GetGeometry(sheetId, mainPlot.MapObjectId);
                geoObject.Id = plotLinked.MapObjectId;
                // Any existing copy is unloaded first, so the load that follows does not put two
                // objects under one id.
                if (MapEngine.Content.Map.Sheets.Get(sheetId).Get(plotLinked.MapObjectId) != null)
                {
                    ToolManager.IO.UnloadGeometries(sheetId, plotLinked.MapObjectId.Yield());
                }

                ToolManager.IO.LoadGeometry(sheetId, geoObject);
                // Plots hidden in the list stay hidden on the map.
                if (!plotLinked.IsVisibleInMaster)
                {
                    ToolManager.IO.SetVisible(sheetId, geoObject.Id, false);
                }

                // Adding the id makes the copy count as modified for the base processing that runs
                // after this loop, and SetInModifyingState marks the plot as being edited.
                ModifiedMapObjectIds.Add(geoObject.Id);
                SetInModifyingState(plotLinked);
                // Reordering after each load keeps the fresh copy behind its main plot.
                OrderPlotMapObjects(mainPlot);
            }

            base.AfterModifyMapObject();
        }

        private void OrderPlotMapObjects(Guid mainPlotId)
        {
            // A null result, when no item has this id, is ignored by the overload.
            OrderPlotMapObjects(CurrentItems.FirstOrDefault(item => item.Id == mainPlotId));
        }

        /// <summary>
        /// Moves the intra plots, then the secondary plots, behind their main plot on the map.
        /// </summary>
        private void OrderPlotMapObjects(PlotView mainPlotToOrder)
        {
            // Ordering needs an engine and a sheet, and the target must be a main plot loaded on
            // that sheet. Otherwise the call does nothing.
            if (MapEngine == null
                || MapCategorySheetView == null
                || mainPlotToOrder == null
                || !mainPlotToOrder.IsInMap(MapEngine, MapCategorySheetView.SheetId)
                || mainPlotToOrder.PlotCrop.PVPlotKind != PVPlotKinds.MainPlot)
            {
                return;
            }

            // Only children loaded on the sheet are passed, so no ids of unloaded objects reach
            // the reorder. The intra plots are moved first, then the secondary plots.
            ToolManager.GeometryOrder.MoveBackOf(
                MapCategorySheetView.SheetId,
                mainPlotToOrder.MapObjectId,
                CurrentItems
                    .Where(item => item.PlotCrop.MainPlotId == mainPlotToOrder.Id
                                   && item.IsInMap(MapEngine, MapCategorySheetView.SheetId)
                                   && item.PlotCrop.PVPlotKind == PVPlotKinds.IntraPlot)
                    .Select(item => item.MapObjectId));

            ToolManager.GeometryOrder.MoveBackOf(
                MapCategorySheetView.SheetId,
                mainPlotToOrder.MapObjectId,
                CurrentItems
                    .Where(item => item.PlotCrop.MainPlotId == mainPlotToOrder.Id
                                   && item.IsInMap(MapEngine, MapCategorySheetView.SheetId)
                                   && item.PlotCrop.PVPlotKind == PVPlotKinds.SecondaryPlot)
                    .Select(item => item.MapObjectId));
        }

        protected override void IsMapModeChanged()
        {
            base.IsMapModeChanged();
            // Totals and the selected count are recomputed on every mode change. Diagnostic labels
            // are refreshed only when entering map mode with an engine, and only for visible rows.
            InitializeTotalSurfaces();
            UpdateSelectedPlotCount();
            if (IsMapMode && MapEngine != null)
            {
                UpdateDiagMapLabels(CurrentItems.Where(item => item.IsVisibleInMaster));
            }

            // The Znt and Spe commands are refreshed so their availability follows the new mode.
            ComputeZntCommand.Refresh();
            ComputeSpeCommand.Refresh();
            SetCurrentIntraPlot();
        }

        public override void InitMapNewView(IMapObjectView view, GeoObject geoObject)
        {
            // The islet is resolved before the city because InitCityFromMapObject reads the
            // IsletId set here. The business kind always comes from
            // CurrentObjectBusinessKindToAdd.
            base.InitMapNewView(view, geoObject);
            PlotView newPlot = view as PlotView;
            InitIsletFromMapObject(geoObject, newPlot);
            InitCityFromMapObject(geoObject, newPlot);
            newPlot.ObjectBusinessKindId = CurrentObjectBusinessKindToAdd.Id;
        }

        private void InitCityFromMapObject(GeoObject geoObject, PlotView newPlot)
        {
            // The city comes from the plot's islet when that islet has one; otherwise it is
            // located from the geometry. An empty result, or one equal to the empty Guid string,
            // leaves the city unchanged.
            string cityId = string.Empty;
            if (!GuidHelper.IsNullOrEmpty(newPlot.PlotDescription.IsletId))
            {
                BusinessResult<LookupIslet> isletResult = InstanceFor<LookupIsletDataProvider>(LookupIsletDataProvider.Description)
                    .GetEntity(newPlot.PlotDescription.IsletId.Value);
                // Any islet lookup errors go through CheckBusinessResult before the value is read.
                CheckBusinessResult(isletResult);
                LookupIslet islet = isletResult.Value;
                if (islet != null && !string.IsNullOrEmpty(islet.CityId))
                {
                    cityId = islet.CityId;
                }
            }

            if (string.IsNullOrEmpty(cityId))
            {
                cityId = CityHelper.GetCityId(geoObject, LocationDataProvider);
            }

            if (!string.IsNullOrEmpty(cityId) && cityId != Guid.Empty.ToString())
            {
                // BeginEdit is called only when a city will actually be assigned.
                newPlot.PlotDescription.BeginEdit();
                newPlot.PlotDescription.CityId = cityId;
            }
        }

        private void InitIsletFromMapObject(GeoObject geoObject, PlotView newPlot)
        {
            BusinessResult businessResult;
            IsletFilter isletFilter = new IsletFilter
            {
                DefaultFilterSettings = DefaultFilter,
                MapFilter = new MapFilter()
            };
            // The islet is looked up by the new geometry using the default filter and an empty map
            // filter. Errors go through CheckBusinessResult.
            Guid isletId = ServiceProviderHelper<IInputIsletService>.Instance.GetIsletId(
                MapToolHelper.GeoObjectToPVMapObject(geoObject),
                isletFilter,
                out businessResult);
            CheckBusinessResult(businessResult);

            // An empty id means no islet was matched, so the description is left as it is.
            if (isletId == Guid.Empty)
            {
                return;
            }

            newPlot.PlotDescription.BeginEdit();
            LookupIslet islet = GetLookupIslet(isletId);
            // The plot's farm is replaced by the islet's farm when they differ, keeping the plot
            // under the same farm as its islet.
            if (islet != null && newPlot.PlotDescription.FarmId != islet.FarmId)
            {
                newPlot.PlotDescription.FarmId = islet.FarmId;
            }

            newPlot.PlotDescription.IsletId = isletId;
        }

        public override void ValidateTool()
        {
            // Overlap correction is checked before islet extension. The active sub-module handles
            // validation, the property is then set to null, and base validation is skipped.
            if (IsPlotOverlapCorrecting)
            {
                PlotOverlapCorrectModule.Validate();
                PlotOverlapCorrectModule = null;
                return;
            }

            if (IsPlotIsletExtending)
            {
                PlotIsletExtensionModule.Validate();
                PlotIsletExtensionModule = null;
                return;
            }

            base.ValidateTool();
        }

        public override void CancelTool(bool askConfirmation)
        {
            // Cancellation follows the same order. The askConfirmation flag reaches only the base
            // cancel, not the sub-modules.
            if (IsPlotOverlapCorrecting)
            {
                PlotOverlapCorrectModule.Cancel();
                PlotOverlapCorrectModule = null;
                return;
            }

            if (IsPlotIsletExtending)
            {
                PlotIsletExtensionModule.Cancel();
                PlotIsletExtensionModule = null;
                return;
            }

            base.CancelTool(askConfirmation);
        }

        public override bool CanValidateTool()
        {
            // Whether the tool can be validated is decided by the active sub-module, when there is
            // one.
            if (IsPlotOverlapCorrecting)
            {
                return PlotOverlapCorrectModule.CanValidate();
            }

            if (IsPlotIsletExtending)
            {
                return PlotIsletExtensionModule.CanValidate();
            }

            return base.CanValidateTool();
        }

        public override string ComputeTitleMapToolsSideBar()
        {
            // The sidebar title names the active sub-module in upper case using invariant culture.
            // Otherwise the base title is used.
            if (IsPlotOverlapCorrecting)
            {
                return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.FieldCorrection").ToUpper(CultureInfo.InvariantCulture);
            }

            if (IsPlotIsletExtending)
            {
                return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.FieldIsletExtension").ToUpper(CultureInfo.InvariantCulture);
            }

            return base.ComputeTitleMapToolsSideBar();
        }

        public override void AspectUpdated()
        {
            // CurrentPlots is refreshed before each plot reloads its crop aspect, and the base
            // update runs last.
            CurrentPlots.Refresh();
            foreach (PlotView plot in CurrentItems)
            {
                plot.ReloadCropsAspect();
            }

            base.AspectUpdated();
        }
    }
}
