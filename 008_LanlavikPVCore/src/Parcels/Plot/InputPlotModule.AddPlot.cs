/*
 * Supports the plot-editing module. It validates an edited plot, maps plots from one harvest year
 * to the next, and reports which plot ids are selected. It also sets up the list's sort order,
 * derives rights, visibilities and labels from plot settings and function rights, and adds plots,
 * including undersown begin and end plots. The methods share the module's CurrentItems and
 * CurrentPlots views, and they cache loaded images and SPE kinds in fields that are filled on
 * first use. PVPlotKindToAdd must be set before an add or insert is triggered and is reset to None
 * once the new row exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.ZNT;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using Lanlavik.Progiciel.ServiceModel;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    using Right = Lanlavik.Rights.RightType;

    public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, InputPlot.PlotView>, IEnvironmentInfo, Lanlavik.PV.Core.Action.IActionModal<InputPlotModule, Lanlavik.PV.Common.Parcels.Plot.Plot, Lanlavik.PV.Core.Parcels.Plot.InputPlot.PlotView>
    {
        /// <summary>
        /// The kind of plot the next add creates, set just before an add or insert and put back to None after it.
        /// </summary>
        private PVPlotKinds PVPlotKindToAdd { get; set; }

        /// <summary>
        /// Runs the plot checks only when the view has a crop that is Main, Secondary or
        /// IntermediaryRestorationCrop, or that has a crop id set, and only when
        /// IsNotNeededToValidate is false. Any other plot passes with no violations added.
        /// </summary>
        private void PlotViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Common.Parcels.Plot.Plot, InputPlot.PlotView> e)
        {
            if (e.EntityView.PlotCrop != null)
            {
                if (e.EntityView.PlotCrop.PVPlotKind == PVPlotKinds.Main || e.EntityView.PlotCrop.PVPlotKind == PVPlotKinds.Secondary
                || e.EntityView.PlotCrop.PVPlotKind == PVPlotKinds.IntermediaryRestorationCrop || !GuidHelper.IsNullOrEmpty(e.EntityView.PlotCrop.CropId))
                {
                    // RUL-285292 : si la validation est demandé par l'ouverture de la fenetre info batch, cela veut dire que la surface de la parcelle a déjà été validée il n'est pas nécessaire de la revalider
                    if (!IsNotNeededToValidate)
                    {
                        // Both checks merge into a local result first, so the event's
                        // BusinessResult is touched only when at least one violation was found.
                        var businessResult = new BusinessResult();

                        // Validation en création ou en mise à jour
                        var plotRule = new PlotRule();
                        // The function fetched as "183" is passed to CheckPlot only when the
                        // manager returns it as a FunctionPV. Otherwise CheckPlot receives an
                        // empty list.
                        List<FunctionPV> functions = new List<FunctionPV>();
                        var plotCleaning = Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("183") as FunctionPV;
                        if (plotCleaning != null)
                            functions.Add(plotCleaning);

                        // CheckPlot works on the entity being edited (UpdatingEntity), while the
                        // surface check works on the view itself.
                        businessResult.Merge(plotRule.CheckPlot(e.EntityView.UpdatingEntity, functions));
                        businessResult.Merge(PlotViewHelper.CheckPlotSurface(e.EntityView));

                        if (businessResult.HasViolations())
                        {
                            e.BusinessResult.Merge(businessResult);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps each old plot id to the plot view that holds its counterpart in the new harvest
        /// year. Only pairs whose new id is among the loaded items are kept. For example, if the
        /// service returns {A→X, B→Y} and only X is in CurrentItems, the result is {A: view X}.
        /// </summary>
        internal Dictionary<Guid, InputPlot.PlotView> GetPlotViewInNewHarvestYear(List<Guid> oldPlotIds, int oldHarvestYear, int newHarvestYear)
        {
            var plotIds = new Dictionary<Guid, InputPlot.PlotView>();
            BusinessResult businessResult;
            var result = ServiceProviderHelper<IInputPlotService>.Instance.GetPlotIdInNewHarvestYear(oldPlotIds, oldHarvestYear, newHarvestYear, out businessResult);

            // Service violations are handled before the mapping is used, so a failed lookup never
            // fills the dictionary.
            CheckBusinessResult(businessResult);

            foreach (var plot in result)
            {
                // Ids with no loaded view are skipped rather than failing. Dictionary.Add throws
                // if the service result repeats an old id.
                if (CurrentItems.Any(p => p.Id == plot.Value))
                    plotIds.Add(plot.Key, CurrentItems.First(p => p.Id == plot.Value));
            }

            return plotIds;
        }

        /// <summary>
        /// Returns the image id for a plot kind. It loads the plot image library once and reuses it
        /// on later calls. If the load leaves _plotImages null, the next call tries the service
        /// again.
        /// </summary>
        private Guid GetCropImageId(PVPlotKinds pvPlotKinds)
        {
            if (_plotImages == null)
            {
                BusinessResult businessResult;
                _plotImages = this.InstanceOf<IImageLibraryService>().LoadImagesByConcept(Concept.Plot, out businessResult);

                CheckBusinessResult(businessResult);
            }

            // The choice of image for the kind is made by PlotRule from the cached library.
            return PlotRule.GetImageId(_plotImages, pvPlotKinds);
        }

        /// <summary>
        /// With a selection, returns the ids of the selected non-trace plots, whether or not they
        /// are visible in the master list. With no selection, returns every plot that is visible in
        /// the master list and is not a trace. If nothing qualifies, the list is empty.
        /// </summary>
        public override List<Guid> GetSelectedIds()
        {
            List<Guid> selectedIds = new List<Guid>();
            if (!CurrentItems.SelectedItems.IsNullOrEmpty())
            {
                foreach (InputPlot.PlotView plot in CurrentItems.SelectedItems)
                {
                    if (!plot.IsTrace)
                        selectedIds.Add(plot.Id);
                }
            }
            else
            {
                foreach (InputPlot.PlotView plot in CurrentItems)
                {
                    if (plot.IsVisibleInMaster && !plot.IsTrace)
                        selectedIds.Add(plot.Id);
                }
            }

            return selectedIds;
        }

        public override Concept GetSelectedConcept()
        {
            return Concept.Plot;
        }

        /// <summary>
        /// The DependOn paths make the binding read this value again when the current item or its
        /// crop kind changes.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.PlotCrop.PVPlotKind")]
        [DependOn("CurrentItems[AnyItems].IsCurrentItem")]
        public Right PACTabItemRightType
        {
            get
            {
                // NONE when there is no current item, when that item is a trace, or when function
                // "138" is missing or has no right. WRITE only when the current item has a crop
                // and the current plot in CurrentPlots is a Main plot that is visible in the
                // master list. READ otherwise.
                if (CurrentItems.CurrentItem == null)
                {
                    return Right.NONE;
                }
                else
                {
                    if (CurrentItems.CurrentItem.IsTrace)
                    {
                        return Right.NONE;
                    }
                    else
                    {
                        var pacFunction = FunctionManager.Instance.GetFunction("138");
                        if (pacFunction == null || pacFunction.RightType == Right.NONE)
                            return Right.NONE;

                        // The plot kind and visibility are read from CurrentPlots' current item,
                        // not from CurrentItems.
                        var selectedPlot = CurrentPlots.CurrentItem as InputPlot.PlotView;
                        if (CurrentItems.CurrentItem.PlotCrop != null && selectedPlot != null && selectedPlot.PlotCrop != null &&
                            selectedPlot.PlotCrop.PVPlotKind == PVPlotKinds.Main &&
                            selectedPlot.IsVisibleInMaster)
                        {
                            return Right.WRITE;
                        }

                        return Right.READ;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the list's sort order inside one deferred refresh, with _isSorting raised for
        /// the duration. On the first call the saved collection is empty, so the list's existing
        /// sorts are copied into it. On later calls those saved sorts are restored to the list
        /// before the required keys are added.
        /// </summary>
        public void AddSort()
        {
            _isSorting = true;

            using (CurrentItems.DeferRefresh())
            {
                if (_currentSortDescriptions == null)
                    _currentSortDescriptions = new SortDescriptionCollection();

                if (_currentSortDescriptions.Count > 0)
                {
                    CurrentItems.SortDescriptions.Clear();
                    foreach (var sortDescription in _currentSortDescriptions)
                    {
                        CurrentItems.SortDescriptions.Add(sortDescription);
                    }
                }
                else
                {
                    _currentSortDescriptions.Clear();
                    foreach (var sortDescription in CurrentItems.SortDescriptions)
                    {
                        _currentSortDescriptions.Add(sortDescription);
                    }
                }

                SortDescriptionCollection sortDescriptions = CurrentItems.SortDescriptions;

                // Plot name and plot kind sorts are added, each in ascending order, only if that
                // property is not already sorted, so the keys are never duplicated.
                if (sortDescriptions.FindIndex(item => item.PropertyName == "PlotDescription.Name") < 0)
                {
                    sortDescriptions.Add(new SortDescription("PlotDescription.Name", ListSortDirection.Ascending));
                }

                if (sortDescriptions.FindIndex(item => item.PropertyName == "PlotCrop.PVPlotKind") < 0)
                {
                    sortDescriptions.Add(new SortDescription("PlotCrop.PVPlotKind", ListSortDirection.Ascending));
                }

                // After the two checks above, the collection holds at least two entries, so both
                // indexes exist. When name is followed directly by kind, MainPlotId goes between
                // them. For example, empty sorts become [Name, Kind] and then [Name, MainPlotId,
                // Kind]. A second pass finds [MainPlotId, Kind] at the end and does not insert it
                // again.
                if (sortDescriptions[sortDescriptions.Count - 2].PropertyName == "PlotDescription.Name" &&
                    sortDescriptions[sortDescriptions.Count - 1].PropertyName == "PlotCrop.PVPlotKind")
                {
                    sortDescriptions.Insert(sortDescriptions.Count - 1, new SortDescription("PlotCrop.MainPlotId", ListSortDirection.Ascending));
                }

                // The descending diagnosis sort is placed first only while sorting by that column
                // is on and the column's right is READ. In every other case it is removed, so it
                // never lingers in the collection.
                if (SortByDiagnosisColumn && DisplayDiagnosisColumn == Right.READ)
                {
                    if (!sortDescriptions.Contains(new SortDescription("DiagnosisIcon", ListSortDirection.Descending)))
                        sortDescriptions.Insert(0, new SortDescription("DiagnosisIcon", ListSortDirection.Descending));
                }
                else
                {
                    if (sortDescriptions.Contains(new SortDescription("DiagnosisIcon", ListSortDirection.Descending)))
                        sortDescriptions.Remove(new SortDescription("DiagnosisIcon", ListSortDirection.Descending));
                }
            }
            _isSorting = false;
        }

        /// <summary>
        /// Derives the plot form's rights, visibilities and SPE/ZNT label from the settings flags,
        /// where 1 means managed, and from function rights. The delete-secondary right is refreshed
        /// first.
        /// </summary>
        private void InitializePlotSettingsDependency(PlotSettings plotSettings)
        {
            UpdateDeleteSecondaryPlotRightType(plotSettings);

            // Adding a previous undersown plot needs both a creation right on function "4" and a
            // nonzero IsUndersownCropsManaged.
            if (!PV.Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "4") || plotSettings.IsUndersownCropsManaged == 0)
                AddPreviousUndersownPlotRightType = Right.NONE;
            else
                AddPreviousUndersownPlotRightType = Right.WRITE;

            if (plotSettings.IsSPEManaged == 1)
                SPERightType = Right.WRITE;
            else
                SPERightType = Right.NONE;

            // ZNT counts as managed only when function "95" has some right and the settings flag
            // is 1.
            bool isZNTManaged = FunctionManager.Instance.GetFunction("95").RightType != Rights.RightType.NONE && plotSettings.IsZNTManaged == 1;

            if (isZNTManaged)
                ZNTVisibility = Visibility.Visible;
            else
                ZNTVisibility = Visibility.Collapsed;

            // The ZNT reduction is shown only when ZNT itself is visible and the solution's
            // country code is "FR".
            ZNTReductionVisibility = ZNTVisibility == Visibility.Visible && FunctionManagerClientHelper.GetSolutionCountryCode() == "FR" ? Visibility.Visible : Visibility.Collapsed;

            // The combined SPE/ZNT area is writable as soon as either feature is managed.
            if (plotSettings.IsSPEManaged == 1 || isZNTManaged)
                SPEZNTRightType = Right.WRITE;
            else
                SPEZNTRightType = Right.NONE;

            // Picks the combined label when both features are managed, the single label when one
            // is, and an empty label when neither is.
            if (plotSettings.IsSPEManaged == 1 && isZNTManaged)
                SPEZNTLabel = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.SPEZNT");
            else if (plotSettings.IsSPEManaged == 1)
                SPEZNTLabel = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.SPE");
            else if (isZNTManaged)
                SPEZNTLabel = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.ZNT");
            else
                SPEZNTLabel = "";

            // Each SPE spreading kind follows the same pattern: a managed kind makes its own value
            // WRITE and its excluded counterpart READ, and an unmanaged kind sets both to NONE.
            if (plotSettings.IsSPEManureManaged == 1)
            {
                SPEManureRightType = Right.WRITE;
                ExcludedSPEManureRightType = Right.READ;
            }
            else
            {
                SPEManureRightType = Right.NONE;
                ExcludedSPEManureRightType = Right.NONE;
            }

            if (plotSettings.IsSPELiquidManureManaged == 1)
            {
                SPELiquidManureRightType = Right.WRITE;
                ExcludedSPELiquidManureRightType = Right.READ;
            }
            else
            {
                SPELiquidManureRightType = Right.NONE;
                ExcludedSPELiquidManureRightType = Right.NONE;
            }

            if (plotSettings.IsSPEOtherManaged == 1)
            {
                SPEOtherRightType = Right.WRITE;
                ExcludedSPEOtherRightType = Right.READ;
            }
            else
            {
                SPEOtherRightType = Right.NONE;
                ExcludedSPEOtherRightType = Right.NONE;
            }
        }

        /// <summary>
        /// Completes a newly created current row. It assigns the module's plot unit and sets
        /// characteristic properties. When a crop exists, it hides UndersownEnd rows from the
        /// master list, shows all other kinds, and recomputes the totals. PVPlotKindToAdd is reset
        /// even when there is no crop, so the next add starts with no kind.
        /// </summary>
        private void AddPlot()
        {
            CurrentItems.CurrentItem.PlotUnit = PlotUnit;

            CurrentItems.CurrentItem.SetCharacteristicsProperties(true);

            if (CurrentItems.CurrentItem.PlotCrop != null)
            {
                if (CurrentItems.CurrentItem.PlotCrop.PVPlotKind == PVPlotKinds.UndersownEnd)
                {
                    CurrentItems.CurrentItem.IsVisibleInMaster = false;
                }
                else
                {
                    CurrentItems.CurrentItem.IsVisibleInMaster = true;
                }

                InitializeTotalSurfaces();
            }

            PVPlotKindToAdd = PVPlotKinds.None;
        }

        /// <summary>
        /// Adds an undersown begin or end plot for the given crop. It returns true without adding
        /// anything when there is no current row. It returns false when validation has errors, when
        /// cropId is empty, or when the current row already has the requested neighbour. Otherwise
        /// it returns true only if the item count grew by exactly one.
        /// </summary>
        internal bool AddUndersownPlot(Guid cropId, PVPlotKinds pvPlotKinds)
        {
            int previousItemsCount = CurrentItems.Count;
            bool plotAdded = false;

            // Validation runs before anything is added, so a row with error-level violations never
            // gets an undersown neighbour.
            this.Validate(CultureInfo.CurrentCulture);
            if (!this.HasPropertiesViolation(BusinessViolationLevel.Error) && cropId != Guid.Empty)
            {
                if (CurrentItems.CurrentItem == null)
                {
                    plotAdded = true;
                }
                else if ((pvPlotKinds == PVPlotKinds.UndersownBegin && CurrentPreviousUndersownPlot == null)
                    || (pvPlotKinds == PVPlotKinds.UndersownEnd && CurrentNextUndersownPlot == null))
                {
                    // Set before the entity is added or the row inserted, and reset right after,
                    // so the kind applies only to this one new plot.
                    PVPlotKindToAdd = pvPlotKinds;
                    InputPlot.PlotView newlyAddedPlot;

                    // Si la parcelle mère et interculture jeune ne sont pas sur la même ferme et sur la même campagne que celles de la ligne en cours,
                    // alors il faut créer une nouvelle parcelle
                    // /!\ ne fonctionne pas si on copie/colle uniquement la parcelle interculture jeune ou mère. Voir SRH-9780(RUL-100013)
                    if (pvPlotKinds == PVPlotKinds.UndersownEnd)
                    {
                        // The main plot is looked up in CurrentPlots by the current row's
                        // MainPlotId. First throws when no plot matches.
                        var plotCrop = CurrentPlots.Cast<InputPlot.PlotView>().Where(p => p.Id == CurrentItems.CurrentItem.PlotCrop.MainPlotId).First();
                        Common.Parcels.Plot.Plot nextUndersownPlot = new Common.Parcels.Plot.Plot();
                        // The new plot's defaults come from the rights of functions "138", "275"
                        // and "305" and from whether the licence country is FR. It takes the farm
                        // and surface unit from the main plot, with the harvest year one past the
                        // current one.
                        var _initPlotParameters = new InitPlotParameters()
                        {
                            IsPACManaged = (FunctionManager.Instance.GetFunction("138").RightType) != Right.NONE,
                            IsPERManaged = (FunctionManager.Instance.GetFunction("275").RightType) != Right.NONE,
                            HaveCropCyle = (FunctionManager.Instance.GetFunction("305").RightType) != Right.NONE,
                            IsSIEXManaged = ClientContext.Current.InstalledLicence.Country == Resources.CountryCode.FR.ToString(),
                            PVPlotKind = PVPlotKinds.UndersownEnd,
                            FarmId = plotCrop.PlotDescription.FarmId,
                            HarvestYear = CurrentHarvestYear + 1,
                            SurfaceUnitId = plotCrop.PlotSurfaces.SurfaceUnitId
                        };
                        new PlotRule().InitializeDefaultValues(nextUndersownPlot, _initPlotParameters);
                        // HarvestYearId is then set to the current harvest year's id, overwriting
                        // whatever the defaults put there.
                        nextUndersownPlot.PlotDescription.HarvestYearId = CurrentHarvestYearId;

                        // Mise à jour du statut de la parcelle
                        InitializeOtherPlot(nextUndersownPlot, PVPlotKinds.UndersownEnd);

                        // Initialisation des surfaces d'épandages
                        if (_sPEKinds == null)
                        {
                            BusinessResult businessResult;
                            _sPEKinds = ServiceProviderHelper<IInputPlotService>.Instance.LoadSPEKinds(out businessResult);
                            ThrowBusinessResult(businessResult);
                        }

                        if (_sPEKinds != null)
                        {
                            // Order starts at 1 and follows the order of the kind list. Orders 1,
                            // 2 and 3 take the manure, liquid manure and other managed flags, and
                            // any later order is set to 0. For example, the third kind gets Order
                            // 3 and IsSPEOtherManaged. Each surface is copied from the main plot's
                            // SPE surface with the same Order, and First throws if the main plot
                            // has none.
                            int order = 1;
                            foreach (var sPEkind in _sPEKinds)
                            {
                                var plotSPESpreadingSurface = new PlotSPESpreadingSurface();
                                plotSPESpreadingSurface.SPEKindName = sPEkind.Name;
                                plotSPESpreadingSurface.Order = order;
                                plotSPESpreadingSurface.SpreadingSurface = plotCrop.PlotSurfaces.PlotSPESpreadingSurfaces.Where(item => item.Order == order).First().SpreadingSurface.Value;
                                switch (order)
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
                                nextUndersownPlot.PlotSurfaces.PlotSPESpreadingSurfaces.Add(plotSPESpreadingSurface);
                                order++;
                            }
                        }

                        // Initialisation des surfaces d'épandages des ZNT
                        foreach (var zntKind in this.InstanceFor<ZntKindDataProvider>(ZntKindDataProvider.Description).Content.Values.Where(item => item.IsVisible).OrderBy(item => item.Order))
                        {
                            var plotZNTSpreadingSurface = new PlotZNTSpreadingSurface();
                            plotZNTSpreadingSurface.ZNTKindId = zntKind.Id;
                            plotZNTSpreadingSurface.Order = zntKind.Order;
                            plotZNTSpreadingSurface.Name = zntKind.Name;
                            plotZNTSpreadingSurface.SpreadingSurface = plotCrop.PlotSurfaces.PlotZNTSpreadingSurfaces.Where(item => item.Order == zntKind.Order).First().SpreadingSurface.Value;
                            nextUndersownPlot.PlotSurfaces.PlotZNTSpreadingSurfaces.Add(plotZNTSpreadingSurface);
                        }

                        // Adding the entity to CurrentEntities is what the next line relies on to
                        // find its view in CurrentItems by id. First throws if no such view
                        // exists.
                        CurrentEntities.Add(nextUndersownPlot);
                        newlyAddedPlot = CurrentItems.First(item => item.Id == nextUndersownPlot.Id);

                        // CurrentPlots is rebuilt after the add so that the new plot can become
                        // its current item.
                        IsNextUndersownPlotAdded = true;
                        GetCurrentPlots();
                        CurrentPlots.MoveCurrentTo(newlyAddedPlot);
                    }

                    else
                    {
                        // When the current row is the last filtered row, the new begin plot is
                        // appended. Otherwise it is inserted directly after the current row.
                        if (CurrentItems.CurrentPosition == CurrentItems.FilteredCount - 1)
                        {
                            CurrentItems.Add();
                        }
                        else
                        {
                            CurrentItems.Insert(CurrentItems.CurrentPosition + 1);
                        }

                        // The new view is found as the pending added item whose crop kind is
                        // UndersownBegin.
                        newlyAddedPlot = CurrentItems.First(item => item.IsAdding && item.PlotCrop.PVPlotKind == PVPlotKinds.UndersownBegin);
                    }

                    PVPlotKindToAdd = PVPlotKinds.None;

                    // The crop goes into edit mode before CropId is assigned, so the crop change
                    // belongs to that pending edit.
                    newlyAddedPlot.PlotCrop.BeginEdit();
                    newlyAddedPlot.PlotCrop.CropId = cropId;

                    // Success needs the count to grow by exactly one. If the add did not change
                    // the count, false is returned even though a view was edited.
                    if (CurrentItems.Count == previousItemsCount + 1)
                    {
                        plotAdded = true;
                    }
                }
            }

            return plotAdded;
        }

        /// <summary>
        /// Without a creation right on function "4", deleting secondary plots is NONE. Otherwise it
        /// is WRITE when the current plot is Secondary and secondary crops are managed, READ when
        /// only some owned Secondary plot exists in CurrentPlots, and NONE in every other case.
        /// </summary>
        private void UpdateDeleteSecondaryPlotRightType(PlotSettings plotSettings)
        {
            if (!FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "4"))
            {
                DeleteSecondaryPlotRightType = Right.NONE;
                return;
            }

            var ownedSecondaryPlots = CurrentPlots.Cast<InputPlot.PlotView>()
                .Where(plot => plot.IsOwned && plot.PlotCrop != null && plot.PlotCrop.PVPlotKind == PVPlotKinds.Secondary)
                .ToList();

            var currentPlot = CurrentPlots.CurrentItem as InputPlot.PlotView;
            if (currentPlot != null && currentPlot.PlotCrop != null
                && currentPlot.PlotCrop.PVPlotKind == PVPlotKinds.Secondary && plotSettings.IsSecondaryCropsManaged == 1)
            {
                DeleteSecondaryPlotRightType = Right.WRITE;
            }
            else if (ownedSecondaryPlots.Any() && plotSettings.IsSecondaryCropsManaged == 1)
            {
                DeleteSecondaryPlotRightType = Right.READ;
            }
            else
            {
                DeleteSecondaryPlotRightType = Right.NONE;
            }
        }
    }
}
