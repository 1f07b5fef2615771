/*
 * Builds the spreading-unit list print dialog. The selection form is shown in a presenter, and the
 * print module is built from that form's module. The filter module is made read-only from the
 * given settings, or left empty when none are given. Parameter changes are routed to Module.Setup,
 * and closing is guarded by the presenter.
 */
using System.Windows.Controls;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Core.Printing.SpreadingUnitSelection;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Progiciel.Windows.Host;
using Lanlavik.Windows;
using System.ComponentModel;
using System.Windows;

namespace Lanlavik.PV.Core.Printing.SpreadingUnitList
{
    /// <summary>
    /// Formulaire d'impression de la liste des unités d'épandage
    /// </summary>
    public partial class SpreadingUnitListPrintingForm : UIForm
    {
        private UIContentPresenter _selectionPresenter;

        private SelectedSpreadingUnitForm _selectionForm;

        public new SpreadingUnitListPrintingModule Module
        {
            get { return (SpreadingUnitListPrintingModule)base.InternalModule; }
        }

        /// <summary>
        /// Passing null filter settings sends construction down the empty filter module branch.
        /// </summary>
        public SpreadingUnitListPrintingForm() : this(null, null)
        {
        }

        public SpreadingUnitListPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            this.InitializeComponent();

            xDocumentPrintingButtonsControl.Focus();

            _selectionPresenter = new UIContentPresenter(xSelectedEntitiesContentPresenter);

            _selectionForm = new SelectedSpreadingUnitForm(mainFormatState, defaultFilterSettings);
            _selectionPresenter.Show(_selectionForm);

            // Must follow the selection form's creation because it uses that form's Module. Module
            // is null before this line.
            base.InternalModule = new SpreadingUnitListPrintingModule(_selectionForm.Module);

            if (defaultFilterSettings != null)
            {
                // Crée le module du filtre dans son état courant.
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(Common.Settings.PVContextLevel.GlobalFilter, defaultFilterSettings,
                    new Lanlavik.Windows.Data.UIModuleOption[] { Lanlavik.Windows.Data.UIModuleBaseOptions.ReadOnly });
            }
            else
            {
                // The cast selects the constructor overload that takes an ISettingsService.
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule((ISettingsService)null);
            }
            xPrintingChoiceControl.DataContext = Module;
            base.PrepareParamChanged += SpreadingUnitListPrintingForm_PrepareParamChanged;
            base.Closing += SpreadingUnitPrintingForm_Closing;
        }

        private void SpreadingUnitPrintingForm_Closing(object sender, CancelEventArgs e)
        {
            // Keeps the dialog open when the presenter's CloseAll returns false.
            e.Cancel = !_selectionPresenter.CloseAll();
        }

        private void SpreadingUnitListPrintingForm_PrepareParamChanged(object sender, ParamChangeEventArgs e)
        {
            // Setup receives null when the parameter is not a DocumentPrintingParameters.
            // Otherwise Setup reads the detail parameters and document code and then loads the
            // selected units.
            Module.Setup(e.Param as DocumentPrintingParameters);
        }
    }
}
