/*
 * Code-behind for a plot selection window used by printing and export. The form creates a
 * SelectedPlotModule from its constructor arguments. Only when both arguments are null does it
 * defer loading until the first Loaded event, where LaunchMode chooses the module's load method.
 * ShowSelectionLookupCommand opens a multi-select plot lookup. SetLookupPlotFilter builds that
 * lookup's filter from module state, both before the dialog opens and again when the lookup module
 * raises Initialize. Confirmed picks are written back to Module.SelectedIds and pushed through
 * Module.UpdateSelectedPlots.
 */
using System;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using System.Linq;

namespace Lanlavik.PV.Core.Printing;

public partial class SelectedPlotForm : UIForm
{
    #region Attributes

    private DelegateCommand _showSelectionLookupCommand;
    /// <summary>
    /// The default of None makes the deferred load do nothing; only Default and
    /// DefaultFilterSettings trigger a load.
    /// </summary>
    public static readonly DependencyProperty LaunchModeProperty = DependencyProperty.Register("LaunchMode", typeof(LaunchMode), typeof(SelectedPlotForm), new FrameworkPropertyMetadata(LaunchMode.None));
    public static readonly DependencyProperty SelectionParameterProperty = DependencyProperty.Register("SelectionParameter", typeof(SelectionParameter), typeof(SelectedPlotForm), new FrameworkPropertyMetadata(new SelectionParameter()));

    #endregion

    #region Properties Methods

    public LaunchMode LaunchMode
    {
        get
        {
            return (LaunchMode)GetValue(LaunchModeProperty);
        }
        set
        {
            SetValue(LaunchModeProperty, value);
        }
    }

    public SelectionParameter SelectionParameter
    {
        get
        {
            return (SelectionParameter)GetValue(SelectionParameterProperty);
        }
        set
        {
            SetValue(SelectionParameterProperty, value);
        }
    }

    /// <summary>
    /// A typed view over the base form's InternalModule; the cast throws if InternalModule holds
    /// another module type.
    /// </summary>
    public SelectedPlotModule Module
    {
        get
        {
            return (SelectedPlotModule) InternalModule;
        }
        set
        {
            InternalModule = value;
        }
    }

    /// <summary>
    /// Created on first read and reused afterwards, so every binding gets the same command
    /// instance.
    /// </summary>
    public DelegateCommand ShowSelectionLookupCommand
    {
        get
        {
            if (_showSelectionLookupCommand == null)
            {
                _showSelectionLookupCommand = new DelegateCommand("ShowSelectionLookupCommand", typeof(SelectedPlotForm), ShowSelectionLookupCommand_Execute);
            }
            return _showSelectionLookupCommand;
        }
    }

    #endregion

    #region Commands execute

    private void ShowSelectionLookupCommand_Execute(object parameter)
    {
        ShowSelectionLookup();
    }

    #endregion

    #region Construction

    /// <summary>
    /// Passes two nulls, which is the only case where the constructor schedules loading on Loaded.
    /// </summary>
    public SelectedPlotForm()
        : this(null, null)
    {
    }

    public SelectedPlotForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
    {
        InitializeComponent();
        InitializeModule(mainFormatState, defaultFilterSettings);
        // When either argument is given, no Loaded handler is attached, so LaunchMode is never
        // read and this form runs no module load.
        if(mainFormatState == null && defaultFilterSettings == null)
        {
            Loaded += new RoutedEventHandler(SelectedPlotForm_Loaded);
        }
    }

    #endregion

    #region Methods

    private void ShowSelectionLookup()
    {
        var helper = LookupHelper.CreateHelper(Module);
        helper.KindId = "PlotModalLookupKind";
        helper.IsMultiSelection = true;

        LookupPlotFilter filter = new LookupPlotFilter();
        SetLookupPlotFilter(filter);
        var entities = Module.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).GetEntities(filter);

        // A null list is replaced before use because Intersect and SequenceEqual below need a
        // non-null source.
        if (Module.SelectedIds == null)
            Module.SelectedIds = new System.Collections.Generic.List<Guid>();

        // Preselection keeps only the plots that the current filter can still show. Intersect
        // keeps the order of Module.SelectedIds and drops repeats: selected {A, B, A, C} with
        // available {C, A} gives {A, C}. With no entities, the full list is passed as the same
        // object as Module.SelectedIds.
        if(entities.Value != null && entities.Value.Count() > 0)
        {
            helper.SelectedKeys = Module.SelectedIds.Intersect(entities.Value.Select(item => item.PlotId)).ToList();
        }
        else
        {
            helper.SelectedKeys = Module.SelectedIds;
        }          

        // The lookup builds its own filter when it initializes. This handler applies the same
        // settings to that filter, so the dialog lists the set that the preselection was computed
        // against.
        LookupPlotModule.LookupEvents[helper].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupPlotFilter>>(SelectedPlotForm_Initialize);

        if (helper.ShowDialog() == DialogResult.OK)
        {
            // SequenceEqual is order-sensitive, so the same plots in another order count as a
            // change. For the plots export/import document, the module is updated on every OK even
            // when nothing changed.
            if (!Module.SelectedIds.SequenceEqual((System.Collections.Generic.List<Guid>)helper.SelectedKeys) || Module.DocumentCode == EnumHelperPV.StringValueOf(DocumentCodes.PlotsExportImport))
            {
                Module.SelectedIds = (System.Collections.Generic.List<Guid>)helper.SelectedKeys;
                Module.UpdateSelectedPlots();
            }
        }
    }

    void SelectedPlotForm_Initialize(object sender, InitializeLookupModuleEventArgs<LookupPlotFilter> e)
    {
        SetLookupPlotFilter(e.Params);
    }

    /// <summary>
    /// Serves both the preselection query and the dialog's own filter, so both work from the same
    /// plot set.
    /// </summary>
    private void SetLookupPlotFilter(LookupPlotFilter filter)
    {
        // Get filter.
        var plotFilter = Module.PlotFilter;

        // Initialize override columns rights.
        filter.ModalRightType.HarvestingDateColumnOverrideRightType = Module.HarvestingDateColumnOverrideRightType;
        filter.ModalRightType.HarvestYearColumnOverrideRightType = Module.HarvestYearColumnOverrideRightType;
        filter.ModalRightType.HarvestYearFilterOverrideRightType = Module.HarvestYearFilterOverrideRightType;
        filter.ModalRightType.FarmColumnOverrideRightType = Module.FarmColumnOverrideRightType;
        filter.ModalRightType.FarmFilterOverrideRightType = Module.FarmFilterOverrideRightType;

        filter.DataKinds = DataKinds.Columns;

        filter.LoadingLevel = LoadingLevel.PlotBase;
        filter.IsFilterShown = true;
        filter.InputKind = InputKinds.MultiLine;
        filter.MainFormatState = FormatStateManager.GetFormatState();
        // InitPVPlotKinds below also leaves out UndersownPlot in this case.
        if (Module.IsPrintingWithoutUndersownCrop())
        {
            filter.IsPrintingWithoutUndersownCrop = true;
        }

        InitPVPlotKinds(filter);

        // Copies the farm ids into a new list so the filter never shares Module.FarmIds.
        // Module.FarmIds must not be null, or the loop throws.
        var farmIds = new System.Collections.Generic.List<Guid>();
        foreach (var item in Module.FarmIds)
        {
            farmIds.Add(item);
        }
        filter.FarmIds = farmIds;
        filter.HarvestYearIds = new System.Collections.Generic.List<Guid>() { Module.HarvestYearId };

        // When ferti data is displayed, the crop and variety lists are reset to empty and the
        // module's PlotFilter is ignored. Otherwise the plot filter's ids are copied through
        // DeepCopy when present.
        if (Module.DisplayFertiData())
        {
            filter.PlotInfoLevels = PlotInfoLevels.FertiCrop;
            filter.DisplayFertiCrop = true;
            filter.IsFertiPlotRequired = false;
            filter.FertiVarietyIds = new System.Collections.Generic.List<Guid>();
            filter.FertiPlotCropIds = new System.Collections.Generic.List<Guid>();
            filter.VarietyIds = new System.Collections.Generic.List<Guid>();
            filter.CropIds = new System.Collections.Generic.List<Guid>();
        }
        else if (plotFilter != null)
        {
            if (!plotFilter.CropIds.IsNullOrEmpty())
            {
                filter.CropIds = plotFilter.CropIds.DeepCopy<System.Collections.Generic.List<Guid>>();
            }
            else
            {
                filter.CropIds = new System.Collections.Generic.List<Guid>();
            }

            if (!plotFilter.VarietyIds.IsNullOrEmpty())
            {
                filter.VarietyIds = plotFilter.VarietyIds.DeepCopy<System.Collections.Generic.List<Guid>>();
            }
            else
            {
                filter.VarietyIds = new System.Collections.Generic.List<Guid>();
            }
        }

        // Document checked: Croquis version Google Earth (sur carte)
        if (Module.DocumentKind == DocumentKinds.SketchGoogleEarth)
        {
            filter.OnlyWithGeometry = true;
        }

        // Reached with null lists when PlotFilter is null and ferti data is off; the lookup then
        // gets empty lists rather than null.
        if (filter.CropIds == null)
        {
            filter.CropIds = new System.Collections.Generic.List<Guid>();
        }

        if (filter.VarietyIds == null)
        {
            filter.VarietyIds = new System.Collections.Generic.List<Guid>();
        }

        // These column choices are fixed, whatever the branches above decided.
        filter.DisplayPlotKindColumn = true;
        filter.DisplayIsletNameColumn = false;
        filter.DisplayIsletCodeColumn = true;
        filter.DisplayIsletCodeRoColumn = false;
        filter.DisplayCropNameColumn = true;
        filter.DisplaySoilKindColumn = false;
        filter.DisplayVarietyNameColumn = false;
    }

    /// <summary>
    /// Adds kinds with |= on top of whatever the filter already holds, comparing each setting with
    /// 1. Secondary and undersown plots need both the visibility setting and the matching plot
    /// setting. For example, IsSecondaryPlotVisible 1 with IsSecondaryCropsManaged 0 leaves out
    /// SecondaryPlot. Undersown plots are also left out when printing without the undersown crop.
    /// </summary>
    private void InitPVPlotKinds(LookupPlotFilter lookupPlotFilter)
    {
        var plotFilterSettings = Module.PlotFilterSettings;
        var isSecondaryCropsManaged = Module.PlotSettings.IsSecondaryCropsManaged;
        var isUndersownCropsManaged = Module.PlotSettings.IsUndersownCropsManaged;
        if(plotFilterSettings.IsMainPlotVisible == 1)
        {
            lookupPlotFilter.PVPlotKinds |= PVPlotKinds.MainPlot;
        }
        if(plotFilterSettings.IsSecondaryPlotVisible == 1 && isSecondaryCropsManaged == 1)
        {
            lookupPlotFilter.PVPlotKinds |= PVPlotKinds.SecondaryPlot;
        }
        if(!Module.IsPrintingWithoutUndersownCrop() && plotFilterSettings.IsUndersownPlotVisible == 1 && isUndersownCropsManaged == 1)
        {
            lookupPlotFilter.PVPlotKinds |= PVPlotKinds.UndersownPlot;
        }
    }

    /// <summary>
    /// Runs the load that LaunchMode selects, then removes itself so a later Loaded event does not
    /// load again. Removing through a new delegate works because delegates compare equal by target
    /// and method.
    /// </summary>
    private void SelectedPlotForm_Loaded(object sender, RoutedEventArgs e)
    {
        switch (LaunchMode)
        {
            case LaunchMode.Default:
                Module.LoadData();
                break;

            case LaunchMode.DefaultFilterSettings:
                Module.LoadDataDefaultFilterSettings();
                break;
        }

        Loaded -= new RoutedEventHandler(SelectedPlotForm_Loaded);
    }

    /// <summary>
    /// Replaces InternalModule through the Module setter; both arguments may be null.
    /// </summary>
    private void InitializeModule(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
    {
        Module = new SelectedPlotModule(mainFormatState, defaultFilterSettings);
    }

    #endregion
}
