/*
 * Handles the planted-grape and plot-history parts of the plot input module. When the grape tab
 * becomes visible, the grapes of the current plot are loaded on demand through the plot service.
 * Rootstock and claim lookups are loaded first, then each matching PlotView gets the grapes and a
 * default sort. The merge, cut and update commands each hand the chosen grapes to the detail
 * module returned by GetPlantedGrapeDetailModule; merge and update then save this module. The plot
 * history is loaded lazily and guarded by the view's IsLoadHistoryInvalidated flag. Changing
 * PreviousPlotId sets that flag again, so the next display reloads the history.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels.Plot;
using static Lanlavik.PV.Common.ResourcesString;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.UIEntityForm;
using static Lanlavik.PV.Core.Parcels.Plot.InputPlot.PlotHistoryView;
using System.Linq;
using Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.PV.Common.List.Claim;
using Lanlavik.PV.Common.List.Rootstock;
using Lanlavik.ComponentModel;
using System.ComponentModel;
using Lanlavik.Data.Internal;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    using InputPlotServiceProvider = Lanlavik.ServiceModel.ServiceProviderHelper<IInputPlotService>;

    ///<summary>
    ///Classe de la fenêtre de saisie des parcelles
    ///</summary>
    public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Common.Parcels.Plot.Plot, PlotView>
    {
        /// <summary>
        /// Handles the lazy load of the grape tab. It stops early when there is no current plot or
        /// the plot is still being added. For a plot whose crop is not attached to vines, it moves
        /// the tab control to index 2. The wait cursor is stopped in a finally block, so it is
        /// cleared even if the load throws.
        /// </summary>
        private void PlantedGrapesProperty_LoadingValueOnVisible( object sender, LoadingOnVisibleEventArgs<PlotView> e )
        {
            PlotView currentPlot = this.CurrentItems.CurrentItem;
            if ( currentPlot == null )
            {
                return;
            }

            if ( currentPlot.IsAdding )
            {
                return;
            }

            if ( currentPlot.PlotCrop.AttachmentKind != AttachmentKind.Vine )
            {
                this.CurrentTabControlIndex = 2;
                return;
            }

            // The service is called only while PlantedGrapes is null. Once LoadPlantedGrapeData
            // sets a collection, later visibility events skip the call. If the service returned
            // null for the plot, the tab loads again on each display.
            if ( currentPlot.PlantedGrapes == null )
            {
                Hourglass.StartWait();
                try
                {
                    var res = new BusinessResult();
                    // A one-element id set is passed, so only the current plot's view can match in
                    // LoadPlantedGrapeData. Service violations are gathered in res and then
                    // reported by CheckBusinessResult.
                    this.LoadPlantedGrapeData( new HashSet<Guid>() { this.CurrentItems.CurrentItem.Id }, res );
                    this.CheckBusinessResult( res );
                }
                finally
                {
                    Hourglass.StopWait();
                }
            }
        }

        /// <summary>
        /// Overload for callers without a result of their own: creates a BusinessResult, loads, and
        /// checks it at once.
        /// </summary>
        internal void LoadPlantedGrapeData( HashSet<Guid> plotIds )
        {
            var businessResult = new BusinessResult();
            this.LoadPlantedGrapeData( plotIds, businessResult );
            this.CheckBusinessResult( businessResult );
        }

        /// <summary>
        /// Loads the grapes of the given plots in one service call and pushes them onto the views
        /// already in CurrentItems. An empty set returns before any service call and leaves
        /// businessResult unchanged. The plot service result is merged into businessResult only at
        /// the end, after the views are updated.
        /// </summary>
        internal void LoadPlantedGrapeData( HashSet<Guid> plotIds, BusinessResult businessResult )
        {
            if ( plotIds.Count == 0 )
            {
                return;
            }

            PlotFilter filter = new PlotFilter();
            filter.Ids = plotIds;
            // RespectThreshold is turned off so that every requested id is asked for, together
            // with the PlantedGrapes info level and sub-property loading.
            filter.RespectThreshold = false;

            filter.LoadingLevel = LoadingLevel.AttributeSubProperty;
            BusinessResult<List<Common.Parcels.Plot.Plot>> plotResults = InputPlotServiceProvider.Instance.Load( filter, PlotInfoLevels.PlantedGrapes );
            var plots = plotResults.Value;
            // Lookups are loaded before the collections are assigned to the views, so rootstock
            // and claim references can be resolved when the grapes are shown.
            this.InitializeLookupForPlantedGrapes( plots );

            // Indexing by Id requires the service to return each plot once, because ToDictionary
            // throws on a duplicate key.
            var dicPlots = plots.ToDictionary( item => item.Id );
            // Only views already in CurrentItems are updated. A returned plot with no matching
            // view is ignored, and views not returned keep their current grapes.
            foreach ( PlotView plotView in this.CurrentItems )
            {
                Common.Parcels.Plot.Plot plotEntity;
                if ( dicPlots.TryGetValue( plotView.Id, out plotEntity ) )
                {
                    plotView.SetValueWithoutEdit( PlotView.PlantedGrapesProperty, plotEntity.PlantedGrapes );
                    // AddPlantedGrapesSort reads PlantedGrapes without checking for null, so the
                    // sort is added only when the plot has a grape collection.
                    if ( plotView.PlantedGrapes != null )
                    {
                        AddPlantedGrapesSort( plotView );
                        // Refresh runs after the sort descriptions are in place, so the collection
                        // shows them at once.
                        plotView.PlantedGrapes.Refresh();
                    }
                }
            }

            businessResult.Merge( plotResults );
        }

        /// <summary>
        /// Sets the default order only when no sort exists, so repeated loads do not stack
        /// duplicate sorts and any sort already set is kept. Grapes are sorted by SowingYear
        /// ascending, with ties ordered by Surface descending. Example: (year 3, 5), (year 3, 8),
        /// (year 1, 2) become (year 1, 2), (year 3, 8), (year 3, 5).
        /// </summary>
        private static void AddPlantedGrapesSort( PlotView plot )
        {
            if ( plot.PlantedGrapes.SortDescriptions.IsNullOrEmpty() )
            {
                plot.PlantedGrapes.SortDescriptions.Add( new SortDescription( "SowingYear", ListSortDirection.Ascending ) );
                plot.PlantedGrapes.SortDescriptions.Add( new SortDescription( "Surface", ListSortDirection.Descending ) );
            }
        }

        /// <summary>
        /// Collects the grapes of all loaded plots, skipping plots whose PlantedGrapes is null. It
        /// then registers one read-only lookup request per kind of referenced id on a single
        /// LoadingListManager. LoadEntities( this ) is called once after both requests, and its
        /// result goes through CheckBusinessResult.
        /// </summary>
        private void InitializeLookupForPlantedGrapes( List<Common.Parcels.Plot.Plot> plots )
        {
            var planteGrapes = new PlantedGrapeCollection();
            foreach ( var item in plots )
            {
                if ( item.PlantedGrapes != null )
                    planteGrapes.AddRange( item.PlantedGrapes );
            }

            LoadingListManager<Common.Parcels.Plot.Plot> loader = new LoadingListManager<Common.Parcels.Plot.Plot>();

            // The HashSet removes duplicates: three grapes sharing one rootstock give a single id.
            // Ids for which IsNullOrEmpty is true are skipped.
            var rootstocksIds = new HashSet<Guid>( planteGrapes.Where( item => !item.RootstockId.IsNullOrEmpty() ).Select( item => item.RootstockId.Value ) );
            // The rootstock request is registered only when at least one id remains; the claim
            // request below follows the same rule.
            if ( rootstocksIds.Any() )
            {
                loader.GetEntities( new LookupRootstockFilter() { IdsToLoad = rootstocksIds, DataKinds = DataKinds.ReadOnly, LoadingLevel = LoadingLevel.AttributeSubProperty } );
            }

            var claimsIds = new HashSet<Guid>( planteGrapes.Where( item => !item.ClaimId.IsNullOrEmpty() ).Select( item => item.ClaimId.Value ) );
            if ( claimsIds.Any() )
            {
                loader.GetEntities( new LookupClaimFilter() { IdsToLoad = claimsIds, DataKinds = DataKinds.ReadOnly, LoadingLevel = LoadingLevel.AttributeSubProperty } );
            }

            this.CheckBusinessResult( loader.LoadEntities( this ) );
        }

        #region MergePlantedGrapeCommand
        /// <summary>
        /// Obtient la commande fusionner les cépages
        /// </summary>
        public ViewCommand MergePlantedGrapeCommand
        {
            get { return this.GetValue<ViewCommand>( MergePlantedGrapeCommandProperty ); }
        }

        /// <summary>
        /// Static command handler that forwards to the instance method of the module carried by the
        /// event arguments.
        /// </summary>
        private static void MergePlantedGrapeCommandProperty_Execute( object sender, ViewCommandExecutedEventArgs<InputPlotModule> e )
        {
            e.EntityView.MergePlantedGrape();
        }

        /// <summary>
        /// Expects a current plot with a loaded grape collection, because both are read without a
        /// null check. The selected grapes' ids go into the detail module, which selects them all
        /// and runs its MergeCommand with this module as parameter. The plot module is then saved
        /// with refresh.
        /// </summary>
        private void MergePlantedGrape()
        {
            var selectedIds = this.CurrentItems.CurrentItem.PlantedGrapes.SelectedItems.Select( item => item.Id );

            var inputWindow = this.GetPlantedGrapeDetailModule();
            // selectedIds is a deferred query; it is read only here, when the HashSet is built
            // from the current selection.
            inputWindow.LoadData( new PlantedGrapeFilter() { Ids = new HashSet<Guid>( selectedIds ) } );
            inputWindow.CurrentItems.SelectAll();
            inputWindow.MergeCommand.Execute( this );
            this.Save( true );
        }
        #endregion

        #region CutPlantedGrapeCommand
        /// <summary>
        /// Gets <see cref="CutPlantedGrapeCommand"/>
        /// </summary>
        [DependOn( "CurrentItems.CurrentPosition" )]
        public ViewCommand CutPlantedGrapeCommand
        {
            get { return this.GetValue<ViewCommand>( CutPlantedGrapeCommandProperty ); }
        }

        private static void CutPlantedGrapeCommandProperty_Execute( object sender, ViewCommandExecutedEventArgs<InputPlotModule> e )
        {
            e.EntityView.CutPlantedGrape();
        }

        /// <summary>
        /// Loads only the current grape of the current plot into the detail module, then starts the
        /// PlantedGrapeCut map tool with a null argument. Unlike merge and update, nothing is saved
        /// here.
        /// </summary>
        private void CutPlantedGrape()
        {
            Guid planteGrapeId = this.CurrentItems.CurrentItem.PlantedGrapes.CurrentItem.Id;
            var inputWindow = this.GetPlantedGrapeDetailModule();
            inputWindow.LoadData( new PlantedGrapeFilter() { Ids = new HashSet<Guid>() { planteGrapeId } } );
            inputWindow.ExecuteTool( MapToolKind.PlantedGrapeCut, null );
        }
        #endregion

        #region UpdatePlantedGrapeCommand
        /// <summary>
        /// Gets <see cref="UpdatePlantedGrapeCommand"/>
        /// </summary>
        [DependOn( "CurrentItems.CurrentPosition" )]
        public ViewCommand UpdatePlantedGrapeCommand
        {
            get { return this.GetValue<ViewCommand>( UpdatePlantedGrapeCommandProperty ); }
        }

        /// <summary>
        /// This handler always allows the command. Cases with no current grape are handled inside
        /// UpdatePlantedGrape, which returns early.
        /// </summary>
        private static void UpdatePlantedGrapeCommandProperty_CanExecute( object sender, ViewCommandCanExecuteEventArgs<InputPlotModule> e )
        {
            e.CanExecute = true;
        }

        private static void UpdatePlantedGrapeCommandProperty_Execute( object sender, ViewCommandExecutedEventArgs<InputPlotModule> e )
        {
            e.EntityView.UpdatePlantedGrape();
        }

        /// <summary>
        /// Permet d'ouvrir la fenetre de détail d'un cépages
        /// </summary>
        public void UpdatePlantedGrape()
        {
            // The null-conditional operators return when the current plot has no grape collection
            // or no current grape. CurrentItems.CurrentItem itself is still read without a check.
            var planteGrape = this.CurrentItems.CurrentItem.PlantedGrapes?.CurrentItem;
            if ( planteGrape == null )
            {
                return;
            }

            // Starts as Cancel, so when no dialog is shown the OK branch below is skipped and
            // nothing is saved.
            DialogResult result = DialogResult.Cancel;

            string captionlabel = string.Empty;

            var inputWindow = this.GetPlantedGrapeDetailModule();
            inputWindow.LoadData( new PlantedGrapeFilter() { Ids = new HashSet<Guid>() { planteGrape.Id } } );

            InputPlantedGrapeDetailControl inputPlantedGrapeView = new InputPlantedGrapeDetailControl();
            // The detail control is bound to the item the detail module loaded, not to the grape
            // row of this module.
            inputPlantedGrapeView.DataContext = inputWindow.CurrentItems.CurrentItem;

            // The caption comes from a resource key formatted with the grape's TitleImage.
            captionlabel = ResourcesString.GetString( "Core.Parcels.Plot.%Activity%.InputPlantedGrapeForm.UpdatePlantedGrape", planteGrape.TitleImage );

            // The dialog opens only when the detail module found the grape. The form is disposed
            // by the using block whatever the result.
            if ( inputWindow.CurrentItems.Any() )
            {
                using ( UIModalForm form = new UIModalForm( inputWindow, inputPlantedGrapeView, captionlabel ) )
                {
                    result = form.ShowDialog( false );
                }
            }

            // On OK the plot module is saved and refreshed. When a map engine exists and the
            // active sheet's business kind is Parcellaire, RefreshModule is also run.
            if ( result == Lanlavik.Windows.DialogResult.OK )
            {
                this.Save( refreshAfterSave: true );
                if ( this.PVMapEngine != null && this.LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Parcellaire )
                {
                    this.RefreshModule();
                }
            }
        }
        #endregion

        #region PreviousCropOverrideRightType
        /// <summary>
        /// Renvoi le droit de modifier la culture précédente
        /// </summary>
        [DependOn( "CurrentItems.CurrentPosition" )]
        public RightType PreviousCropOverrideRightType
        {
            get
            {
                // Writable only when all of these hold: function "4" exists with Writable rights,
                // a current plot exists, its PlotHistory is set, and PreviousPlotLabel is not
                // empty. Any failed check gives ReadOnly. The && order makes each null check run
                // before the member it guards.
                if ( FunctionManager.Instance.GetFunction( "4" ) != null && FunctionManager.Instance.GetFunction( "4" ).RightType == RightType.Writable && this.CurrentItems != null && this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.PlotHistory != null && this.CurrentItems.CurrentItem.PlotHistory.PreviousPlotLabel.Length > 0 )
                {

                    return RightType.Writable;
                }
                else
                {
                    return RightType.ReadOnly;
                }
            }
        }
        #endregion

        #region CropHeader
        /// <summary>
        /// Gets or sets <see cref="CropHeader"/>
        /// </summary>
        public string CropHeader
        {
            // Header text kept in the module's property store; the previous, penultimate and N4 to
            // N8 headers below work the same way.
            get { return this.GetValue<string>( CropHeaderProperty ); }
            set { this.SetValue( CropHeaderProperty, value ); }
        }
        #endregion

        #region PreviousCropHeader
        /// <summary>
        /// Gets or sets <see cref="PreviousCropHeader"/>
        /// </summary>
        public string PreviousCropHeader
        {
            get { return this.GetValue<string>( PreviousCropHeaderProperty ); }
            set { this.SetValue( PreviousCropHeaderProperty, value ); }
        }
        #endregion

        #region PenultimateCropHeader
        /// <summary>
        /// Gets or sets <see cref="PenultimateCropHeader"/>
        /// </summary>
        public string PenultimateCropHeader
        {
            get { return this.GetValue<string>( PenultimateCropHeaderProperty ); }
            set { this.SetValue( PenultimateCropHeaderProperty, value ); }
        }

        #endregion

        #region PrePenultimateCropHeader
        /// <summary>
        /// Gets or sets <see cref="PrePenultimateCropHeader"/>
        /// </summary>
        public string PrePenultimateCropHeader
        {
            get { return this.GetValue<string>( PrePenultimateCropHeaderProperty ); }
            set { this.SetValue( PrePenultimateCropHeaderProperty, value ); }
        }
        #endregion

        #region N4CropHeader
        /// <summary>
        /// Gets or sets <see cref="N4CropHeader"/>
        /// </summary>
        public string N4CropHeader
        {
            get { return this.GetValue<string>( N4CropHeaderProperty ); }
            set { this.SetValue( N4CropHeaderProperty, value ); }
        }
        #endregion

        #region N5CropHeader
        /// <summary>
        /// Gets or sets <see cref="N5CropHeader"/>
        /// </summary>
        public string N5CropHeader
        {
            get { return this.GetValue<string>( N5CropHeaderProperty ); }
            set { this.SetValue( N5CropHeaderProperty, value ); }
        }

        #endregion

        #region N6CropHeader
        /// <summary>
        /// Gets or sets <see cref="N6CropHeader"/>
        /// </summary>
        public string N6CropHeader
        {
            get { return this.GetValue<string>( N6CropHeaderProperty ); }
            set { this.SetValue( N6CropHeaderProperty, value ); }
        }
        #endregion

        #region N7CropHeader
        /// <summary>
        /// Gets or sets <see cref="N7CropHeader"/>
        /// </summary>
        public string N7CropHeader
        {
            get { return this.GetValue<string>( N7CropHeaderProperty ); }
            set { this.SetValue( N7CropHeaderProperty, value ); }
        }
        #endregion

        #region N8CropHeader
        /// <summary>
        /// Gets or sets <see cref="N8CropHeader"/>
        /// </summary>
        public string N8CropHeader
        {
            get { return this.GetValue<string>( N8CropHeaderProperty ); }
            set { this.SetValue( N8CropHeaderProperty, value ); }
        }
        #endregion

        #region PlotHistoryProperty

        /// <summary>
        /// Charge l'historique de la parcelle lorsqu'il est affiché et que son chargement a été invalidé
        /// </summary>
        private void PlotHistoryProperty_LoadingValueOnVisible( object sender, LoadingOnVisibleEventArgs<PlotView> e )
        {
            // Without a current plot there is nothing to load. The rest runs only when
            // IsLoadHistoryInvalidated is set, so displaying a history that is already loaded
            // costs no service call.
            if ( this.CurrentItems.CurrentItem == null )
            {
                return;
            }

            // Vérifie si un chargement de l'historique est nécessaire
            if ( this.CurrentItems.CurrentItem.IsLoadHistoryInvalidated )
            {
                PlotHistory plotHistory;
                // Stays false unless the service reports violations. It is written back to the
                // view at the end, so a failed load is tried again on the next display.
                bool isLoadHistoryInvalidated = false;
                // With no previous plot there is nothing to load. An empty history is built and
                // keeps the current YearCode. If Entity.PlotHistory is null at this point, the
                // year before the default harvest year is used.
                if ( this.CurrentItems.CurrentItem.Entity.PlotDescription.PreviousPlotId == null || this.CurrentItems.CurrentItem.Entity.PlotDescription.PreviousPlotId == Guid.Empty )
                {
                    plotHistory = new PlotHistory();
                    plotHistory.YearCode = this.CurrentItems.CurrentItem.Entity.PlotHistory?.YearCode ?? LookupHarvestYearDataProvider.GetEntity( this.PlotFilter.DefaultFilterSettings.HarvestYearId ).YearId - 1;
                }
                else
                {
                    BusinessResult violations;

                    // LoadPlotHistory gets an entity that already has a history year. When none
                    // exists, YearCode is set to the year before the default harvest year; for
                    // example, YearId N gives N - 1.
                    if ( this.CurrentItems.CurrentItem.Entity.PlotHistory == null )
                    {
                        int year = LookupHarvestYearDataProvider.GetEntity( this.PlotFilter.DefaultFilterSettings.HarvestYearId ).YearId;
                        this.CurrentItems.CurrentItem.Entity.PlotHistory = new PlotHistory();
                        this.CurrentItems.CurrentItem.Entity.PlotHistory.YearCode = year - 1;
                    }

                    plotHistory = InputPlotServiceProvider.Instance.LoadPlotHistory( this.CurrentItems.CurrentItem.Entity, out violations );
                    // When the service reports violations, the history is replaced by an empty one
                    // with the same YearCode and the flag is kept for a retry. The violations are
                    // cleared first, so the CheckBusinessResult call below does not report them.
                    if ( violations.HasViolations() )
                    {
                        plotHistory = new PlotHistory();
                        plotHistory.YearCode = this.CurrentItems.CurrentItem.Entity.PlotHistory.YearCode;
                        isLoadHistoryInvalidated = true;
                        violations.Violations.Clear();
                    }

                    this.CheckBusinessResult( violations );
                }

                // The built or loaded history replaces the entity's history in both branches, and
                // the flag is written back.
                this.CurrentItems.CurrentItem.Entity.PlotHistory = plotHistory;
                this.CurrentItems.CurrentItem.IsLoadHistoryInvalidated = isLoadHistoryInvalidated;
            }
        }
        #endregion

        private void PreviousPlotIdProperty_Changed( object sender, UpdatablePropertyChangedEventArgs<PlotDescription, PlotDescriptionView, Guid?> e )
        {
            // Met à jour la valeur de l'entité car l'entité est mis à jour que lors de la validation des données affichées à l'écran
            this.CurrentItems.CurrentItem.PlotDescription.Entity.PreviousPlotId = e.CurrentValue;
            // CopyPlotData gets the parent PlotView, the name of the changed property and the new
            // value.
            CopyPlotData( (PlotView)e.EntityView.ParentView, e.Property.Name, e.CurrentValue );

            // The history year is ensured here as in PlotHistoryProperty_LoadingValueOnVisible,
            // because LoadPlotHistory is called just below.
            if ( this.CurrentItems.CurrentItem.Entity.PlotHistory == null )
            {
                int year = LookupHarvestYearDataProvider.GetEntity( this.PlotFilter.DefaultFilterSettings.HarvestYearId ).YearId;
                this.CurrentItems.CurrentItem.Entity.PlotHistory = new PlotHistory();
                this.CurrentItems.CurrentItem.Entity.PlotHistory.YearCode = year - 1;
            }

            // Charge l'historique de la Parcelle précédente
            if ( e.CurrentValue.HasValue )
            {
                // Runs only when a previous plot is chosen. Clearing the value skips the load and
                // the group update, but still sets the flag below.
                InputPlotServiceProvider.Instance.LoadPlotHistory( this.CurrentItems.CurrentItem.Entity, out BusinessResult res );

                if ( this.CheckBusinessResult( res ) )
                {
                    this.CurrentItems.CurrentItem.IsLoadHistoryInvalidated = true;

                    //MAJ des parcelles de groupe
                    foreach ( PlotView plotView in this.CurrentPlots )
                    {
                        // The MainPlotId test reads the current item, not plotView. So, for each
                        // call, either every other plot in CurrentPlots gets the new
                        // PreviousPlotId or none does.
                        if ( this.CurrentItems.CurrentItem.PlotCrop.MainPlotId == _currentMainPlotId && plotView.Id != this.CurrentItems.CurrentItem.Id )
                        {
                            // The change is made between BeginEdit and EndEdit on each group
                            // plot's description, and that plot's history is marked to be
                            // reloaded.
                            plotView.PlotDescription.BeginEdit();
                            plotView.PlotDescription.PreviousPlotId = e.CurrentValue;
                            plotView.PlotDescription.EndEdit();
                            plotView.IsLoadHistoryInvalidated = true;
                        }
                    }
                }
            }

            // Set whether or not a previous plot was chosen or the load succeeded, so the next
            // display of the history reloads it.
            this.CurrentItems.CurrentItem.IsLoadHistoryInvalidated = true;

            // When the tab control is at index 5, the current history view is refreshed at once
            // instead of waiting for the next display.
            if ( this.CurrentTabControlIndex == 5 )
            {
                this.CurrentItems?.CurrentItem?.PlotHistory?.Refresh();
            }
        }

        #region SPEZNTRightType
        /// <summary>
        /// Gets r sets <see cref="SPEZNTRightType"/>
        /// </summary>
        public RightType SPEZNTRightType
        {
            // A rights value kept in the module's property store; this getter and setter add no
            // rule of their own, and SPERightType below works the same way.
            get { return this.GetValue<RightType>( SPEZNTRightTypeProperty ); }
            set { this.SetValue( SPEZNTRightTypeProperty, value ); }
        }
        #endregion

        #region SPERightType
        /// <summary>
        /// Gets r sets <see cref="SPERightType"/>
        /// </summary>
        public RightType SPERightType
        {
            get { return this.GetValue<RightType>( SPERightTypeProperty ); }
            set { this.SetValue( SPERightTypeProperty, value ); }
        }
        #endregion

        #region ManureDepositRight
        /// <summary>
        /// Renvoi le droit de la propriété DepositPlaceKind
        /// </summary>
        public static RightType ManureDepositRightType
        {
            get
            {
                // Static and independent of the current plot: the solution country code "FR" gives
                // Writable, and any other code, including an empty one, gives Hidden.
                if ( FunctionManagerClientHelper.GetSolutionCountryCode() == "FR" )
                {
                    return RightType.Writable;
                }
                else
                {
                    return RightType.Hidden;
                }
            }
        }
        #endregion
    }
}
