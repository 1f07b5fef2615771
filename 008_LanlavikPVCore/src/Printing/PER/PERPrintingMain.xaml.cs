/*
 * Builds and wires the dialog for printing the PER document over a set of selected farms. The
 * constructor embeds a farm-selection form, builds the printing module from that form's module,
 * chooses the default-filter module, and binds the choice and filter controls. Proposed filter
 * changes are forwarded to the module, and closing waits on the embedded selection content.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using DefaultFilterSettings = Lanlavik.PV.Common.Settings.DefaultFilterSettings;
namespace Lanlavik.PV.Core.Printing.PER;
/// <summary>
/// Interaction logic for PERPrintingForm.xaml
/// </summary>
public partial class PERPrintingForm : Lanlavik.Progiciel.Windows.UIForm
{
    #region Membres

    /// <summary>
    /// Hosts the embedded farm-selection form; it is set before the module and used when the dialog
    /// closes.
    /// </summary>
    private Lanlavik.Progiciel.Windows.Host.UIContentPresenter _selectionPresenter;

    #region Propriétés

    public PERPrintingModule Module
    {
        get { return (PERPrintingModule)InternalModule; }
    }

    #endregion
    #endregion

    #region Constructeurs
    /// <summary>
    /// Passing null settings yields an unrestricted default-filter module.
    /// </summary>
    public PERPrintingForm() : this(null)
    {
    }

    public PERPrintingForm(DefaultFilterSettings defaultFilterSettings)
    {
        InitializeComponent();
        this.xDocumentPrintingButtonsControl.Focus();

        var selectedFarmPrintingForm = InitializeSelectedFarmPrintingForm();
        InitializeModule(selectedFarmPrintingForm);

        this.DefaultDialogHostButton = Lanlavik.Windows.Host.DialogHostButton.Halftone;

        // With settings, the filter module is read-only at plot context level; without them, it is
        // built from null.
        if (defaultFilterSettings != null)
        {
            this.Module.DefaultFilterModule = new Lanlavik.PV.Core.Settings.InputDefaultFilterSettingsModule(Common.Settings.PVContextLevel.Plot, defaultFilterSettings, Lanlavik.Windows.Data.UIModuleBaseOptions.ReadOnly);
        }
        else
        {
            this.Module.DefaultFilterModule = new Lanlavik.PV.Core.Settings.InputDefaultFilterSettingsModule(null);
        }
        this.xPrintingChoiceControl.DataContext = this.Module;

        this.PrepareParamChanged += this.Module.FarmSelectionPrintingForm_PrepareParamChanged;

        this.Closing += this.PERPrintingForm_Closing;

        // Reads Module.DefaultFilterModule, so it must run after the assignment above.
        this.InitDefaultFilterModule();
    }


    private void PERPrintingForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        // The dialog stays open if CloseAll returns false.
        e.Cancel = !this._selectionPresenter.CloseAll();
    }

    private Core.Printing.SelectedFarmForm InitializeSelectedFarmPrintingForm()
    {
        this._selectionPresenter = new Lanlavik.Progiciel.Windows.Host.UIContentPresenter(this.xSelectedEntitiesContentPresenter);
        Core.Printing.SelectedFarmForm selectedFarmPrintingForm = null;
        // If construction or Show throws, any form already created is disposed and the exception
        // is rethrown; a failed constructor leaves the variable null, so nothing is disposed.
        try
        {
            selectedFarmPrintingForm = new Core.Printing.SelectedFarmForm();
            this._selectionPresenter.Show(selectedFarmPrintingForm);
        }
        catch
        {
            selectedFarmPrintingForm?.Dispose();
            throw;
        }
        return selectedFarmPrintingForm;
    }

    /// <summary>
    /// Initialisation du module
    /// </summary>
    private void InitializeModule(Core.Printing.SelectedFarmForm selectedFarmPrintingForm)
    {
        this.InternalModule = new PERPrintingModule(selectedFarmPrintingForm.Module);
    }
    /// <summary>
    /// Binds the filter control to the filter module, gives both override rights read-write, and
    /// subscribes to proposed filter changes.
    /// </summary>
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
    #endregion
}
