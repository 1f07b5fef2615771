/*
 * Builds and wires the dialog for printing the harvest document over a set of selected plots. The
 * constructor embeds a plot-selection form, builds the harvest module from that form's module,
 * picks the default-filter module, binds the controls and hooks up events. The order matters: the
 * selection presenter must exist before the module, and the module before the filter module is
 * read. On closing, the dialog stays open unless the embedded selection content agrees to close.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using IApplicationResources = Lanlavik.ApplicationResources;
using DefaultFilterSettings = Lanlavik.PV.Common.Settings.DefaultFilterSettings;
namespace Lanlavik.PV.Core.Printing.Harvest;
/// <summary>
/// Classe responsable du document Récolte.
/// </summary>
public partial class HarvestPrintingForm : Lanlavik.Progiciel.Windows.UIForm
{
    #region Membres

    /// <summary>
    /// Hosts the embedded plot-selection form in the xSelectedEntitiesContentPresenter area. It is
    /// set while the module is being built and is later asked by the Closing handler to close its
    /// content.
    /// </summary>
    private Lanlavik.Progiciel.Windows.Host.UIContentPresenter _selectionPresenter;

    #region Propriétés

    public HarvestPrintingModule Module
    {
        // Casts the module set by InitializeModule; before that assignment the cast of a null
        // reference returns null.
        get { return (HarvestPrintingModule)this.InternalModule; }
    }

    #endregion
    #endregion

    #region Constructeurs

    /// <summary>
    /// With all arguments null, the filter module is built unrestricted and the harvest module
    /// falls back to its default realized-only status list.
    /// </summary>
    public HarvestPrintingForm() : this(null, null, null)
    {
    }

    public HarvestPrintingForm(Data.FormatState.MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings, IEnumerable<int> actionStatusIds)
    {
        // InitializeComponent must run first, because the named controls it creates are used by
        // every later step.
        this.InitializeComponent();
        this.xDocumentPrintingButtonsControl.Focus();

        var selectedPlotPrintingForm = InitializeSelectedPlotPrintingForm(mainFormatState, defaultFilterSettings);
        // The harvest module is built from the selection form's module, so the selection form has
        // to be created first.
        InitializeModule(selectedPlotPrintingForm, actionStatusIds);
        this.DefaultDialogHostButton = Lanlavik.Windows.Host.DialogHostButton.Halftone;


        // Supplied settings give a read-only filter module at plot context level; without them, an
        // unrestricted filter module is built from null.
        if (defaultFilterSettings != null)
        {
            this.Module.DefaultFilterModule = new Lanlavik.PV.Core.Settings.InputDefaultFilterSettingsModule(Common.Settings.PVContextLevel.Plot, defaultFilterSettings, Lanlavik.Windows.Data.UIModuleBaseOptions.ReadOnly);
        }
        else
        {
            this.Module.DefaultFilterModule = new Lanlavik.PV.Core.Settings.InputDefaultFilterSettingsModule(null);
        }
        this.xPrintingChoiceControl.DataContext = this.Module;

        this.PrepareParamChanged += this.Module.PlotSelectionPrintingForm_PrepareParamChanged;

        this.Closing += this.PossibleHarvestSchedulePrintingFormClosing;

        // Runs last because it reads Module.DefaultFilterModule, which is only assigned just
        // above.
        this.InitDefaultFilterModule();
    }

    private void InitDefaultFilterModule()
    {
        Lanlavik.PV.Core.Settings.InputDefaultFilterSettingsModule module = this.Module.DefaultFilterModule;
        this.xDefaultFilterSettingsControl.DataContext = module;
        this.xDefaultFilterSettingsControl.CompaniesOverrideRightType = Rights.RightType.ReadWrite;
        this.xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = Rights.RightType.ReadWrite;
        module.FilterChanging += DefaultFilterModule_FilterChanging;
    }

    private void DefaultFilterModule_FilterChanging(object sender, Lanlavik.PV.Core.Settings.DefaultFilterSettingsChangingEventArgs e)
    {
        this.Module.DefaultFilterChanging(e.ProposedValue);
    }

    private void PossibleHarvestSchedulePrintingFormClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        // The close is cancelled whenever CloseAll reports that some hosted content refused to
        // close.
        e.Cancel = !this._selectionPresenter.CloseAll();
    }

    private SelectedPlotForm InitializeSelectedPlotPrintingForm(Data.FormatState.MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
    {
        this._selectionPresenter = new Lanlavik.Progiciel.Windows.Host.UIContentPresenter(this.xSelectedEntitiesContentPresenter);
        SelectedPlotForm selectedPlotPrintingForm = null;
        // If creating or showing the selection form throws, a form that was already built is
        // disposed before the exception is rethrown. If its constructor threw, the variable is
        // still null and the null-conditional call skips disposal.
        try
        {
            selectedPlotPrintingForm = new SelectedPlotForm(mainFormatState, defaultFilterSettings);
            this._selectionPresenter.Show(selectedPlotPrintingForm);
        }
        catch
        {
            selectedPlotPrintingForm?.Dispose();
            throw;
        }
        return selectedPlotPrintingForm;
    }

    private void InitializeModule(SelectedPlotForm selectedPlotPrintingForm, IEnumerable<int> actionStatusIds)
    {
        this.InternalModule = new HarvestPrintingModule(selectedPlotPrintingForm.Module, actionStatusIds);
    }

    #endregion
}
