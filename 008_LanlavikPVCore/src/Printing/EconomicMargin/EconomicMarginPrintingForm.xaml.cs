using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Progiciel.Windows.Host;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Host;


namespace Lanlavik.PV.Core.Printing.EconomicMargin
{
  public partial class EconomicMarginPrintingForm
  {
    private UIContentPresenter _selectionPresenter;

    #region properties

    /// <summary>
    /// Gets the module.
    /// </summary>
    /// <value>The module.</value>
    public new EconomicMarginPrintingModule Module
    {
      get { return (EconomicMarginPrintingModule)InternalModule; }
    }

    #endregion

    #region constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="EconomicMarginPrintingForm"/> class.
    /// </summary>
    public EconomicMarginPrintingForm()
      : this(null, null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EconomicMarginPrintingForm"/> class.
    /// </summary>
    public EconomicMarginPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
    {
      this.InitializeComponent();
      this.xDocumentPrintingButtonsControl.Focus();

      //création et initialisation du sous-formulaire Sélection

      SelectedPlotForm plotSelectionPrintingForm = this.InitializeSelectedPlotPrintingForm(mainFormatState, defaultFilterSettings);

      //Création de la classe Module
      this.InitializeModule(plotSelectionPrintingForm);

      //#2764 Script régression winforms SUP 214- PV - Erreur de validation
      this.DefaultDialogHostButton = DialogHostButton.None;

      // Supplied default filter settings are shown read-only at the print filter level. Without
      // them, an empty editable filter module is used.
      if (defaultFilterSettings != null)
      {
        this.Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(PVContextLevel.PrintingFilter, defaultFilterSettings, UIModuleBaseOptions.ReadOnly);
      }
      else
      {
        this.Module.DefaultFilterModule = new InputDefaultFilterSettingsModule();
      }

      // The choice control binds directly to the print module, so document selection raises the
      // module's document change handling.
      this.xPrintingChoiceControl.DataContext = this.Module;

      //Gestion des Fonctionnalités liées lors de la sélection ou désélection du document
      this.PrepareParamChanged += this.Module.PlotSelectionPrintingForm_PrepareParamChanged;

      this.Closing += this.EconomicMarginPrintingForm_Closing;

      // This has to run after the filter module is assigned above, because it binds the control to
      // that module and subscribes to its events.
      this.InitDefaultFilterModule();
    }

    /// <summary>
    /// Initialisation du DataContext du DefaultFilterControl avec et le Module de filtre parent ainsi que la gestion des évenements
    /// </summary>
    private void InitDefaultFilterModule()
    {
      this.xDefaultFilterSettingsControl.DataContext = this.Module.DefaultFilterModule;

      // Companies and farm groups get the DontManage override in this dialog.
      this.xDefaultFilterSettingsControl.CompaniesOverrideRightType = RightType.DontManage;
      this.xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = RightType.DontManage;

      this.Module.DefaultFilterModule.FilterChanging += this.DefaultFilterModule_FilterChanging;

      this.Module.DisplayHarvestYearChanging += this.DisplayHarvestYearChanging;
    }

    private void DisplayHarvestYearChanging(object sender, DisplayHarvestYearChangingEventArgs e)
    {
      // Access to the harvest year field follows the chosen document, as decided by the module.
      this.xDefaultFilterSettingsControl.HarvestYearOverrideRightType = e.HarvestYearRightType;
    }

    private void DefaultFilterModule_FilterChanging(object sender, DefaultFilterSettingsChangingEventArgs e)
    {
      this.Module.DefaultFilterChanging(e.ProposedValue);
    }

    /// <summary>
    /// Evenement de fermeture de fenêtre
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="CancelEventArgs"/> instance containing the event data.</param>
    private void EconomicMarginPrintingForm_Closing(object sender, CancelEventArgs e)
    {
      // The close is cancelled when the selection presenter cannot close its content, which keeps
      // the dialog open while the plot selection sub-form refuses to close.
      e.Cancel = !this._selectionPresenter.CloseAll();
    }

    /// <summary>
    /// Initialisationde la navigation dans le sélection
    /// </summary>
    /// <param name="mainFormatState">Etat de l'écran.</param>
    private SelectedPlotForm InitializeSelectedPlotPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
    {
      this._selectionPresenter = new UIContentPresenter(this.xSelectedEntitiesContentPresenter);

      SelectedPlotForm plotSelectionPrintingForm = null;
      try
      {
        //le UIContentPresenter se charge du Dispose de la form dans son OnClosed
        plotSelectionPrintingForm = new SelectedPlotForm(mainFormatState, defaultFilterSettings);

        this._selectionPresenter.Show(plotSelectionPrintingForm);
      }
      catch
      {
        plotSelectionPrintingForm?.Dispose();
        throw;
      }

      return plotSelectionPrintingForm;
    }

    /// <summary>
    /// Initialisation du Module
    /// </summary>
    /// <param name="selectedPlotPrintingForm">The selected plot printing form.</param>
    private void InitializeModule(SelectedPlotForm selectedPlotPrintingForm)
    {
      // The print module wraps the selection sub-form's module, so the sub-form has to be created
      // before this call.
      this.InternalModule = new EconomicMarginPrintingModule(selectedPlotPrintingForm.Module);
    }
    #endregion
  }
}
