/*
 * Hosts the stock price supply printing dialog. It shows a supply selection form inside a content
 * presenter, builds the printing module around that form's own module, and binds the printing
 * choices to that module. The constructor's order matters: the module needs the selection form's
 * module, and the bindings need the module. Closing the dialog is refused while the selection
 * presenter cannot close its content.
 */
using System.ComponentModel;
using System.Windows.Controls;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Core.Plot;
using Lanlavik.PV.Core.Printing.SupplySelection;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Windows;
using Lanlavik.Data;

    namespace Lanlavik.PV.Core.Printing.StockPriceSupply
{
    public partial class StockPriceSupplyPrintingForm : UIForm
    {
        /// <summary>
        /// Casts the base InternalModule, so it only returns this module type after
        /// InitializeModule has run.
        /// </summary>
        public StockPriceSupplyPrintingModule Module
        {    get    {    return (StockPriceSupplyPrintingModule)InternalModule;    }    }

        public StockPriceSupplyPrintingForm()
        {
            InitializeComponent();
            this.xDocumentPrintingButtonsControl.Focus();

            // The selection form has to exist first, because the printing module is built from its
            // module.
            SelectedSupplyForm selectedSupplyForm = InitializeSelectedSupplyForm();
            InitializeModule(selectedSupplyForm);

            this.DefaultDialogHostButton = Windows.Host.DialogHostButton.Cancel;

            this.xPrintingChoiceControl.DataContext = Module;

            this.PrepareParamChanged += Module.SupplySelectionPrintingFormPrepareParamChanged;
            this.Closing += StockPriceSupplyPrintingForm_Closing;
        }

        private void StockPriceSupplyPrintingForm_Closing(object sender, CancelEventArgs e)
        {
            // If the presenter cannot close everything it shows, the close is cancelled and the
            // window stays open.
            e.Cancel = !_selectionPresenter.CloseAll();
        }


        private Progiciel.Windows.Host.UIContentPresenter _selectionPresenter;

        /// <summary>
        /// The user control which will be used to display the search criteria and the list of selected Entity selection
        /// </summary>
        private SelectedSupplyForm InitializeSelectedSupplyForm()
        {
            this._selectionPresenter = new Progiciel.Windows.Host.UIContentPresenter(this.xSelectedEntitiesContentPresenter);

            // Define the user control for the edition
            SelectedSupplyForm selectedSituationForm = null;
            selectedSituationForm = new SelectedSupplyForm();

            this._selectionPresenter.Show(selectedSituationForm);

            return selectedSituationForm;
        }


        private void InitializeModule(SelectedSupplyForm selectedSupplyForm)
        {
            this.InternalModule = new StockPriceSupplyPrintingModule(selectedSupplyForm.Module);
        }
    }
}
