/*
 * Works out whether each plot-editing command is allowed, read-only or hidden, and runs the
 * intra-plot data handling and the footer labels and totals of the plot form. Each right type
 * combines function rights read from FunctionManager.Instance with the state of CurrentItems: the
 * current plot, its add state, its actions, its planted grapes and the selection. The DependOn
 * attributes list the property paths whose change makes the form read a computed value again.
 * Intra-plot categories load from IIntraPlotService the first time they become visible. Changing
 * the current data source pushes the plot geometry and the source id into IntraPlotMapManager.
 * Deleting a source saves the module first, then calls the service, then trims the local lists and
 * redraws the plot on the map.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.Runtime.InteropServices;
using Lanlavik.Windows.Input;
using System.Windows;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.Rights;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Common.Parcels.Plot.IntraPlot;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Map.IntraPlot;
using Lanlavik.PV.Core.Parcels.Plot.Synthesis;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using static Lanlavik.PV.Common.Parcels.Plot.PlantedGrape;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.Windows;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Map;
using Lanlavik.Data;
using Lanlavik.PV.Core.Right;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using System.Windows.Automation;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Rights;
using Lanlavik.IC.Common.Linq;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, PlotView>, IEnvironmentInfo, Core.Action.IActionModal<InputPlotModule, Common.Parcels.Plot.Plot, PlotView>
	{
        #region Private Methods

        /// <summary>
        /// Gives every newly created plot-to-cadastral-plot link an empty CadastralPlot when none
        /// was supplied, so the new link always has one to fill in. A CadastralPlot that is already
        /// set is kept.
        /// </summary>
        private void PlotCadastralPlotViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Common.Parcels.Plot.PlotCadastralPlot, PlotCadastralPlotView> e)
        {
            if (e.NewEntity.CadastralPlot == null)
            {
                e.NewEntity.CadastralPlot = new Common.Parcels.CadastralPlot.CadastralPlot();
            }
        }

        /// <summary>
        /// InitCadastralPlotSurfaceLookupUnit
        /// </summary>
        private void InitCadastralPlotSurfaceLookupUnit()
        {
            // Asks ParcelRule which unit the settings use for cadastral surfaces, then loads only
            // that one unit, at key level.
            Guid unitId = ParcelRule.GetPlotKindSurfaceUnit(UnitSettings, PlotKindSurfaceUnitType.Cadastral).UnitId;
            var filter = new LookupUnitFilter
            {
                IdsToLoad = new HashSet<Guid> { unitId },
                LoadingLevel = LoadingLevel.Key
            };

            BusinessResult businessResult;
            // The list that GetEntities returns is not kept. The call is made for its business
            // result, which is checked next.
            LookupUnitDataProvider.GetEntities(filter, out businessResult);
            CheckBusinessResult(businessResult);

            // Reads the single unit back from the provider by id and keeps it in
            // _cadastralPlotSurfaceLookupUnit.
            _cadastralPlotSurfaceLookupUnit = LookupUnitDataProvider.GetEntity(unitId);
        }

        /// <summary>
        /// When a cadastral plot is deleted, every loaded plot that links to it has its whole
        /// PlotCadastralPlots value cleared. SetValueWithoutEdit does this without putting the plot
        /// into edit mode.
        /// </summary>
        private void CadastralPlotViewInstance_Delete(object sender, EntityInstancePropertyBaseEventArgs<Common.Parcels.CadastralPlot.CadastralPlot, Core.Parcels.CadastralPlot.InputCadastralPlot.CadastralPlotView> e)
        {
            foreach (var view in CurrentItems.Where(item => item.PlotCadastralPlots != null))
            {
                // ToList takes a snapshot, so clearing the property during the loop does not
                // affect the links being enumerated.
                foreach (var plotCadastralPlot in view.PlotCadastralPlots.ToList())
                {
                    if (plotCadastralPlot.CadastralPlot.Id == e.EntityView.Id)
                    {
                        view.SetValueWithoutEdit(PlotView.PlotCadastralPlotsProperty, null);
                    }
                }
            }
        }

        /// <summary>
        /// Fills in the plot's intra-plot categories the first time the property becomes visible. A
        /// value already present is kept as it is.
        /// </summary>
        private void IntraPlotDataCategoriesProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<PlotView> e)
        {
            if (e.ParentView.IntraPlotDataCategories != null)
            {
                return;
            }

            // A plot that is about to be merged gets no categories, so its drop-down list stays
            // empty.
            var plot = e.ParentView.Entity;
            // PVCHENGI-2118 : la liste déroulante des catégories doit être vide pour une parcelle qui va etre fusionnée
            if (IsMerging && this._mergedPlotIds.Contains(plot.Id))
            {
                return;
            }
            
            var businessResult = ServiceProviderHelper<IIntraPlotService>.Instance.Load(plot.Id);

            // If the service call fails, the categories stay unset and nothing is assigned.
            if (!CheckBusinessResult(businessResult))
            {
                return;
            }

            plot.IntraPlotDataCategories = businessResult.Value.IntraPlotDataCategories;
        }

        /// <summary>
        /// Reacts only when the source list that changed is the one under the current category of
        /// the current plot. Source lists belonging to other plots or other categories are ignored.
        /// </summary>
        private void IntraPlotDataSourcesProperty_CurrentItemChange(object sender, CurrentItemChangeEventArgs<IntraPlotDataSourceView> e)
        {
            if (e.ListView != CurrentItems.CurrentItem?.IntraPlotDataCategories?.CurrentItem?.IntraPlotDataSources)
            {
                return;
            }

            SetCurrentIntraPlot();
        }

        /// <summary>
        /// Tells IntraPlotMapManager which geometry and which data source to show. It does nothing
        /// when function "228" has right type None.
        /// </summary>
        private void SetCurrentIntraPlot()
        {
            if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "228"))
            {
                return;
            }

            var currentItem = CurrentItems.CurrentItem;
            var intraPlotDataSource = CurrentItems.CurrentItem?.IntraPlotDataCategories?.CurrentItem?.IntraPlotDataSources.CurrentItem;
            // The unit and the format are set before Set, so the manager already has both when it
            // receives the new geometry.
            IntraPlotMapManager.SurfaceLookupUnit = SurfaceLookupUnit;
            IntraPlotMapManager.SurfaceFormat = SurfaceFormat;

            // The manager is reset to no geometry and an empty source id when any of these is
            // true: there is no map engine, no active sheet or no current plot, the form is not in
            // map mode, or the plot has no map object.
            if (PVMapEngine == null || PVMapEngine.Content.Map.ActiveSheet == null || currentItem == null || !IsMapMode || currentItem.MapObjectId == Guid.Empty)
            {
                IntraPlotMapManager.Set(null, Guid.Empty);
            }
            else
            {
                // Looks the plot's map object up on the active sheet. The geometry is null when
                // the sheet has no such object, and the source id falls back to Guid.Empty when no
                // source is current.
                var geometry = PVMapEngine.Content.Map.ActiveSheet.Get(currentItem.MapObjectId)?.Geometry;
                IntraPlotMapManager.Set(geometry, intraPlotDataSource?.Id ?? Guid.Empty);
            }

            // on force le refraichissement le desactivation du bouton de suppression 
            DeleteIntraPlotCommand.Refresh();
        }

        public IntraPlotMapManager IntraPlotMapManager { get; private set; }

        /// <summary>
        /// IntraPlotDataSourceRightType
        /// </summary>
        public RightType IntraPlotDataSourceRightType
        {
            // The setter raises PropertyChanged only when the value actually changes.
            get { return _intraPlotDataSourceRightType; }
            private set
            {
                if (_intraPlotDataSourceRightType == value)
                {
                    return;
                }
                _intraPlotDataSourceRightType = value;
                RaisePropertyChanged(nameof(IntraPlotDataSourceRightType));
            }
        }

        /// <summary>
        /// The &amp;&amp; binds tighter than the ||. The result is None when function "4" has
        /// neither a modification nor a creation right, or when function "228" has no creation
        /// right. Example: modification on "4" but no creation on "228" gives None.
        /// </summary>
        private RightType EvalIntraPlotDataSourceRightType()
        {
            if (!FunctionManagerClientHelper.IsRightTypeModification(FunctionManager.Instance, "4") && !FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "4") || !FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "228"))
            {
                return RightType.None;
            }

            // Even with those rights, a current plot whose IsTrace is set gets None.
            if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.IsTrace)
            {
                return RightType.None;
            }

            return RightType.Allowed;
        }

        public DelegateCommand DeleteIntraPlotCommand { get; private set; }
        /// <summary>
        /// The delete command is enabled only with a current plot that has at least one intra-plot
        /// category, while exactly one plot is selected.
        /// </summary>
        private bool DeleteIntraPlotCommandProperty_CanExecute(object parameter)
        {
            if (CurrentItems.CurrentItem == null)
            {
                return false;
            }

            if (CurrentItems.CurrentItem.IntraPlotDataCategories.IsNullOrEmpty())
            {
                return false;
            }

            if (CurrentItems.SelectedItems.Count == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deletes the current data source of the current category of the current plot. It stops,
        /// with nothing deleted, if the user cancels or if the save fails.
        /// </summary>
        private void DeleteIntraPlotCommandProperty_Execute(object parameter)
        {
            if (CurrentItems.CurrentItem == null)
            {
                return;
            }

            // On demande confirmation à l'utilisateur pour la suppression
            if (DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.DeleteRequestMessageIntraPlot"), MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
            {
                return;
            }

            // Avant de supprimer l'intraplot il faut sauvegarder le modèle courant
            if (Manager.SaveExecutedDefault(this) == false)
            {
                return;
            }

            // The three ids come from the current plot, its current category and that category's
            // current source. They are passed to Delete in the order source, plot, category.
            Guid intraPlotDataSourceId = CurrentItems.CurrentItem.IntraPlotDataCategories.CurrentItem.IntraPlotDataSources.CurrentItem.Id;
            Guid plotId = CurrentItems.CurrentItem.Id;
            Guid intraPlotDataCategoryId = CurrentItems.CurrentItem.IntraPlotDataCategories.CurrentItem.Id;

            BusinessResult businessResult = ServiceProviderHelper<IIntraPlotService>.Instance.Delete(intraPlotDataSourceId, plotId, intraPlotDataCategoryId);

            if (CheckBusinessResult(businessResult) == false)
            {
                return;
            }

            // The local lists change only after the service reports success, so a failed delete
            // leaves the form showing what is still stored.
            CurrentItems.CurrentItem.IntraPlotDataCategories.CurrentItem.IntraPlotDataSources.RemoveCurrentItem();

            // Supprimer la catégorie si plus de sources
            if (CurrentItems.CurrentItem.IntraPlotDataCategories.CurrentItem.IntraPlotDataSources.Count == 0)
            {
                // A category with no sources left is closed with EndEdit and then removed from the
                // plot's category list.
                CurrentItems.CurrentItem.IntraPlotDataCategories.CurrentItem.EndEdit();
                CurrentItems.CurrentItem.IntraPlotDataCategories.RemoveCurrentItem();
            }

            // Ends the module edit, refreshes the delete button's enabled state, and redraws only
            // the current plot's map object.
            EndEdit();
            DeleteIntraPlotCommand.Refresh();

            RefreshMapAspects(CurrentItems.CurrentItem.MapObjectId.Yield().ToList());
        }

        /// <summary>
        /// DescriptionSynthesisRightType
        /// </summary>
        public RightType DescriptionSynthesisRightType
        {
            // The getter writes None into the backing field on every read, so this property always
            // returns None.
            get
            {
                _descriptionSynthesisRightType = RightType.None;
                return _descriptionSynthesisRightType;
            }
        }

        /// <summary>
        /// ActionRightType
        /// </summary>
        public RightType ActionRightType
        {
            // Returns function "99"'s right type as it stands, or None when FunctionManager has no
            // such function.
            get
            {
                if (FunctionManager.Instance.GetFunction("99") != null)
                {
                    return FunctionManager.Instance.GetFunction("99").RightType;
                }
                return RightType.None;
            }
        }

        /// <summary>
        /// HarvestOperationOverrideRightType
        /// </summary>
        public RightType HarvestOperationOverrideRightType
        {
            get
            {
                return _harvestOperationOverrideRightType;
            }
            private set
            {
                if (_harvestOperationOverrideRightType == value)
                    return;
                _harvestOperationOverrideRightType = value;
                RaisePropertyChanged(nameof(HarvestOperationOverrideRightType));
            }
        }

        /// <summary>
        /// PVDEVGES-1535 : Le droit pour le bouton Récolte doit être allowed 
        /// uniquement si la sélection affiche des parcelles séléctionnées qui ont toutes la mêmes espèces botaniques.
        /// </summary>
        private RightType EvalHarvestOperationOverrideRightType()
        {
            // Species are compared only when more than one plot is selected. With one plot
            // selected, or none, the result is Allowed.
            if (this.CurrentItems.SelectedItems != null
                && this.CurrentItems.SelectedItems.Count > 1)
            {
                var idNatureCropLastPlot = 0;
                foreach (var selectedItem in this.CurrentItems.SelectedItems)
                {
                    // Any selected plot without a crop makes the harvest button read-only.
                    if (GuidHelper.IsNullOrEmpty(selectedItem.PlotCrop.CropId))
                    {
                        return RightType.ReadOnly;
                    }

                    var cropLookup = this.LookupCropDataProvider.GetEntity(selectedItem.PlotCrop.CropId.Value);

                    // The first crop's botanical species becomes the reference, and every later
                    // selected plot must match it. Example: species 5, 5, 7 returns ReadOnly at
                    // the third plot, while 5, 5, 5 reaches Allowed.
                    if (idNatureCropLastPlot == 0)
                    {
                        idNatureCropLastPlot = cropLookup.BotanicalSpeciesId;
                    }
                    else if (idNatureCropLastPlot != cropLookup.BotanicalSpeciesId)
                    {
                        return RightType.ReadOnly;
                    }
                }
            }

            return RightType.Allowed;
        }

        /// <summary>
        /// ThirdRightType
        /// </summary>
        public static RightType ThirdRightType
        {
            get
            {
                // The result is None only when functions "21", "22" and "23" all exist and all
                // have right type None. If any one of them is missing or has another right, the
                // result is Allowed.
                if (FunctionManager.Instance.GetFunction("21") != null
                    && FunctionManager.Instance.GetFunction("21").RightType == RightType.None
                    && FunctionManager.Instance.GetFunction("22") != null
                    && FunctionManager.Instance.GetFunction("22").RightType == RightType.None
                    && FunctionManager.Instance.GetFunction("23") != null
                    && FunctionManager.Instance.GetFunction("23").RightType == RightType.None)
                {
                    return RightType.None;
                }
                return RightType.Allowed;
            }
        }

        /// <summary>
        /// SupplyOverrideRightType
        /// </summary>
        public static RightType SupplyOverrideRightType
        {
            get
            {
                // Follows the same rule as ThirdRightType over seven functions. Only when all
                // seven exist with right type None is the result None; otherwise it is Allowed.
                if (FunctionManager.Instance.GetFunction("41") != null
                    && FunctionManager.Instance.GetFunction("41").RightType == RightType.None
                     && FunctionManager.Instance.GetFunction("42") != null
                    && FunctionManager.Instance.GetFunction("42").RightType == RightType.None
                     && FunctionManager.Instance.GetFunction("43") != null
                    && FunctionManager.Instance.GetFunction("43").RightType == RightType.None
                     && FunctionManager.Instance.GetFunction("44") != null
                    && FunctionManager.Instance.GetFunction("44").RightType == RightType.None
                     && FunctionManager.Instance.GetFunction("45") != null
                    && FunctionManager.Instance.GetFunction("45").RightType == RightType.None
                     && FunctionManager.Instance.GetFunction("111") != null
                    && FunctionManager.Instance.GetFunction("111").RightType == RightType.None
                     && FunctionManager.Instance.GetFunction("112") != null
                    && FunctionManager.Instance.GetFunction("112").RightType == RightType.None)
                {
                    return RightType.None;
                }
                return RightType.Allowed;
            }
        }

        /// <summary>
        /// AddActionRightType
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.IsAdded")]
        public RightType AddActionRightType
        {
            // The result is Allowed only when a current plot exists that is neither being added
            // nor just added, and function "99" grants creation. Otherwise it is ReadOnly, never
            // None.
            get
            {
                // Si on est pas en modification et que l'on n'est pas au stade ajout
                if (this.CurrentItems != null
                    && this.CurrentItems.CurrentItem != null
                    && !this.CurrentItems.CurrentItem.IsAdding
                    && !this.CurrentItems.CurrentItem.IsAdded
                    && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "99"))
                {
                    return RightType.Allowed;
                }

                return RightType.ReadOnly;
            }
        }

        /// <summary>
        /// RemoveOrDuplicateActionRightType
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.Actions[AnyItems].IsSelected")]
        [DependOn("CurrentItems.CurrentItem.Actions.CurrentItem.ActionDescription.ActionStatusId")]
        public RightType RemoveOrDuplicateActionRightType
        {
            // Starts from the same plot and creation checks as AddActionRightType. It then also
            // requires a current action that is not at the Black status, and no selected action at
            // that status.
            get
            {
                // Si on est pas en modification et que l'on n'est pas au stade ajout
                if (this.CurrentItems != null
                    && this.CurrentItems.CurrentItem != null
                    && !this.CurrentItems.CurrentItem.IsAdding
                    && !this.CurrentItems.CurrentItem.IsAdded
                    && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "99"))
                {
                    // Si l'objet "CurrentItems.CurrentItem.Actions.CurrentItem" est défini
                    if (this.CurrentItems.CurrentItem.Actions != null && this.CurrentItems.CurrentItem.Actions.CurrentItem != null)
                    {
                        // Si le status de (l'action en cours) est différent de Black (distribuée) on continue
                        if (this.CurrentItems.CurrentItem.Actions.CurrentItem.ActionDescription.ActionStatusId != Convert.ToInt32(EnumHelperPV.StringValueOf(ActionStatuses.Black), CultureInfo.InvariantCulture))
                        {
                            // Pour chaque action de la liste SelectedItems
                            // On Cherche s'il n'y a aucune action au statut Black dans la liste des "CurrentItems.CurrentItem.Actions.SelectedItems" (en cours de sélection)
                            if (this.CurrentItems.CurrentItem.Actions.SelectedItems.FirstOrDefault(item => item.ActionDescription.ActionStatusId == Convert.ToInt32(EnumHelperPV.StringValueOf(ActionStatuses.Black), CultureInfo.InvariantCulture)) == null)
                            {
                                return RightType.Allowed;
                            }
                        }
                    }
                }

                return RightType.ReadOnly;
            }
        }

        /// <summary>
        /// SplitActionRightType
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.Actions[AnyItems].IsSelected")]
        [DependOn("CurrentItems.CurrentItem.Actions.CurrentItem.ActionDescription.ActionStatusId")]
        public RightType SplitActionRightType
        {
            // Needs the same plot and creation checks plus a current action. Unlike remove and
            // duplicate, it does not look at action status.
            get
            {
                // Si on est pas en modification et que l'on n'est pas au stade ajout
                if (this.CurrentItems != null
                    && this.CurrentItems.CurrentItem != null
                    && !this.CurrentItems.CurrentItem.IsAdding
                    && !this.CurrentItems.CurrentItem.IsAdded
                    && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "99")
                    && this.CurrentItems.CurrentItem.Actions != null
                    && this.CurrentItems.CurrentItem.Actions.CurrentItem != null)
                {
                    return RightType.Allowed;
                }

                return RightType.ReadOnly;
            }
        }

        /// <summary>
        /// UpdateActionRightType
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.IsAdded")]
        public RightType UpdateActionRightType
        {
            // Checks the plot but not function "99"'s creation right. Instead, function "99" must
            // be exactly Allowed. When either check fails, the result is None, which hides the
            // control rather than greying it out.
            get
            {
                //modif #15475 08/12/2009
                // Si on est pas en modification et que l'on n'est pas au stade ajout et que l'on est au niveau complétion description action (pas de must/sort)
                if (this.CurrentItems != null
                    && this.CurrentItems.CurrentItem != null
                    && !this.CurrentItems.CurrentItem.IsAdding
                    && !this.CurrentItems.CurrentItem.IsAdded)
                {
                    Function fonctAction = FunctionManager.Instance.GetFunction("99");
                    //modif #29082007
                    if (fonctAction != null && fonctAction.RightType == RightType.Allowed)
                    {
                        return RightType.Allowed;
                    }
                }

                return RightType.None;
            }
        }

        /// <summary>
        /// CreateActionRibonButtonOverrideRightType
        /// </summary>
        [DependOn("CurrentItems.SelectionState")]
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.IsAdded")]
        [DependOn("IsMapMode")]
        [DependOn("ActiveSheetId")]        
        public RightType CreateActionRibonButtonOverrideRightType
        {
            // There are three outcomes. Without creation on function "99" the result is None. With
            // it, the result is ReadOnly unless there is a current plot that is not being added.
            get
            {
                // On vérifie que l'on a les droits 
                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "99"))
                {
                    // Si on est pas en modification et que l'on n'est pas au stade ajout (pas de création sur la ligne en cours de création de modificicaiton)
                    if (this.CurrentItems.CurrentItem != null
                        && !this.CurrentItems.CurrentItem.IsAdding)
                    {
                        // Dans le cas où la feuille de carte n'est pas l'interface graphique (Pas ouverture via le ruban ou liste déroulante de Parcellaire/Intra Parcellaire)
                        // Cela veut dire qu'on créer des action via les créations rapides (poubelle ou intrant)
                        if ((IsMapMode && ActiveSheetBusinessKind != null && ActiveSheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Plot) || !IsMapMode)
                        {
                            return RightType.Allowed;
                        }
                    }

                    return RightType.ReadOnly;
                }

                return RightType.None;
            }
        }
        #endregion

        #region Workflow

        #region Planted grape

        /// <summary>
        /// DeletePlantedGrapeRightType
        /// DROIT FACE AU BOUTON SUPPRIMER CEPAGE
        /// </summary>
        public RightType DeletePlantedGrapeRightType
        {
            // This property has no DependOn attributes, so nothing listed here triggers its
            // re-evaluation. It needs a plot that is neither being added nor added, a
            // PlantedGrapes list, and function "196" exactly Allowed. Otherwise the result is
            // None.
            get
            {
                // Si on est pas en modification et que l'on n'est pas au stade ajout observation de cépages
                if (this.CurrentItems.CurrentItem != null
                 && !this.CurrentItems.CurrentItem.IsAdding
                 && !this.CurrentItems.CurrentItem.IsAdded
                 && this.CurrentItems.CurrentItem.PlantedGrapes != null)
                {
                    // On vérifie si le droit de "Suppression des cépages" est actif
                    Function fonctAction = FunctionManager.Instance.GetFunction("196");
                    //modif #29082007
                    if (fonctAction != null && fonctAction.RightType == RightType.Allowed)
                    {
                        return RightType.Allowed;
                    }
                }

                return RightType.None;
            }
        }

        /// <summary>
        /// UpdatePlantedGrapeRightType
        /// DROIT FACE AU BOUTON "MODIFIER UN CEPAGE"
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.IsAdded")]
        [DependOn("CurrentItems.CurrentItem.PlantedGrapes.SelectionState")]
        public RightType UpdatePlantedGrapeRightType
        {
            // Adds one check to the delete rule: exactly one planted grape must be selected. Zero
            // or several selected give None.
            get
            {
                //modif #15475 08/12/2009
                // Si on est pas en modification et que l'on n'est pas au stade ajout et que l'on est au niveau complétion cépage (pas de must/sort)
                if (this.CurrentItems != null
                    && this.CurrentItems.CurrentItem != null
                    && !this.CurrentItems.CurrentItem.IsAdding
                    && !this.CurrentItems.CurrentItem.IsAdded
                    && this.CurrentItems.CurrentItem.PlantedGrapes != null
                    && this.CurrentItems.CurrentItem.PlantedGrapes.SelectedItems.Count == 1)  // on vérifie qu'il s'agit d'une action mono que l'on passe bien dans la règle "UpdateActionPlanned" qui ouvre la fenetre de description des cépages en mode modification
                {
                    Function fonctAction = FunctionManager.Instance.GetFunction("196");
                    if (fonctAction != null && fonctAction.RightType == RightType.Allowed)
                    {
                        return RightType.Allowed;
                    }
                }

                return RightType.None;
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Backed by the module's property store through ActionStartingDateHeaderProperty rather
        /// than by a field.
        /// </summary>
        public string ActionStartingDateHeader
        {
            get
            {
                return this.GetValue(ActionStartingDateHeaderProperty);
            }
            set
            {
                this.SetValue(ActionStartingDateHeaderProperty, value);
            }
        }

        /// <summary>
        /// Also stored in the property store, here through EndingDateActionRightTypeProperty, and
        /// settable from outside the class.
        /// </summary>
        public RightType EndingDateActionRightType
        {
            get
            {
                return this.GetValue(EndingDateActionRightTypeProperty);
            }
            set
            {
                this.SetValue(EndingDateActionRightTypeProperty, value);
            }
        }

        /// <summary>
        /// When the action settings allow an ending date to be entered, the label reads as a
        /// starting date. Otherwise it reads as a plain date.
        /// </summary>
        public string StartingDateLabel
        {
            get
            {
                if (this.ActionSettings.ActionDomainSettings.EndingDateInput)
                {
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.StartingDate");
                }
                else
                {
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.Date");
                }
            }
        }

        [DependOn("CurrentItems.CurrentItem.Actions.Count")]
        public string TotalActions
        {
            // The action count is passed as a format argument to the footer resource string. The
            // count is 0 when there is no current plot or its actions are not loaded.
            get
            {
                // Label value definition logic
                int total = 0;

                // Intervention are not always Initialized, so we don't mess up with InvalidObjectStateException
                if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.Actions != null)
                {
                    total = this.CurrentItems.CurrentItem.Actions.Count;
                }

                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.ActionsLabelFooter", total);
            }
        }
        [DependOn("CurrentItems.CurrentItem.HeaderActionsCosts")]
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("AmountKind")]
        public string CostUnitHeader
        {
            // Without a current plot, or with empty HeaderActionsCosts, the header is the bare
            // cost label. Otherwise the text is appended in brackets. Example: "X" gives the label
            // followed by " (X)".
            get
            {
                if (CurrentItems.CurrentItem == null || String.IsNullOrEmpty(CurrentItems.CurrentItem.HeaderActionsCosts))
                {
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.ActionCost");
                }
                var sb = new StringBuilder();
                sb.Append(ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.ActionCost"));
                sb.Append(" ");
                sb.Append("(");
                sb.Append(CurrentItems.CurrentItem.HeaderActionsCosts);
                sb.Append(")");
                return sb.ToString();
            }
        }

        [DependOn("CurrentItems.CurrentItem.PlantedGrapes.Count")]
        public decimal TotalPlantedGrapeSurface
        {
            // Adds up only the planted grapes that have a surface. Example: 1.5, null and 2.25
            // give 3.75. The total is recomputed when the count changes, not when a single surface
            // is edited.
            get
            {
                decimal total = 0;
                if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.PlantedGrapes != null)
                {
                    foreach (var plantedGrape in CurrentItems.CurrentItem.PlantedGrapes)
                    {
                        if (plantedGrape.Surface.HasValue)
                        {
                            total += plantedGrape.Surface.Value;
                        }
                    }
                }

                return total;
            }
        }

        public string PlantedGrapeSurfaceFormat
        {
            // The format is computed once from the unit settings for grape surfaces and then
            // cached. It is computed again only while the cached value is null or empty.
            get
            {
                if (String.IsNullOrEmpty(_plantedGrapeSurfaceFormat))
                {
                    this._plantedGrapeSurfaceFormat = ParcelRule.SurfaceFormat(UnitSettings, PlotKindSurfaceUnitType.Grape, true);
                }
                return _plantedGrapeSurfaceFormat;
            }
        }


        [DependOn("CurrentItems.CurrentItem.PlantedGrapes.Count")]
        public string TotalPlantedGrapeRealVineFeetNumber
        {
            // Sums the real vine feet counts that are set, skipping null ones, and formats the
            // total with the current culture. An empty or missing list gives "0".
            get
            {
                int total = 0;
                if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.PlantedGrapes != null)
                {
                    foreach (var plantedGrape in CurrentItems.CurrentItem.PlantedGrapes)
                    {
                        if (plantedGrape.RealVineFeetNumber.HasValue)
                        {
                            total += plantedGrape.RealVineFeetNumber.Value;
                        }
                    }
                }

                return total.ToString(CultureInfo.CurrentCulture);
            }
        }

        [DependOn("CurrentItems.CurrentItem.PlantedGrapes.Count")]
        public string TotalPlantedGrapeDeadVineFeetNumber
        {
            // Does the same for dead vine feet: only the counts that are set are summed, and the
            // total is formatted with the current culture.
            get
            {
                int total = 0;
                if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.PlantedGrapes != null)
                {
                    foreach (var plantedGrape in CurrentItems.CurrentItem.PlantedGrapes)
                    {
                        if (plantedGrape.DeadVineFeetNumber.HasValue)
                        {
                            total += plantedGrape.DeadVineFeetNumber.Value;
                        }
                    }
                }

                return total.ToString(CultureInfo.CurrentCulture);
            }
        }
    }
}
