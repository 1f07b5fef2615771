/*
 * Sets up a worksheet printing dialog. The constructor shows a SelectedActionPrintingForm inside a
 * UIContentPresenter and builds a WorkSheetPrintingModule around that inner form's module. It then
 * binds the printing choice control to the module and forwards PrepareParamChanged to it. The
 * presenter is kept in a field so that closing the dialog can first ask it to close its content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Host;
using Lanlavik.Windows.Controls;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Progiciel.Windows.Controls;
using Lanlavik.Progiciel.Windows.Host;

using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.Data.FormatState;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Printing.WorkSheet
{
    /// <summary>
    /// Logique d'interaction pour WorkSheetPrintingForm.xaml
    /// </summary>
    public partial class WorkSheetPrintingForm : UIForm
    {
        #region Fields

        private UIContentPresenter _selectionPresenter;
        private MainFormatState _mainFormatState;
        private RightType _endingDateOverrideRightType;

        #endregion Fields

        #region Properties

        public WorkSheetPrintingModule Module
        {
            // Casts InternalModule, so it returns null before InitializeModule runs and throws if
            // InternalModule holds another module type.
            get { return (WorkSheetPrintingModule)InternalModule; }
        }

        #endregion Properties

#pragma warning disable CA1062 // Validate arguments of public methods
        #region Constructor

        /// <summary>
        /// Chains with a null format state and the zero RightType value, which are handed on
        /// unchanged to the selection form.
        /// </summary>
        public WorkSheetPrintingForm()
            : this(null, 0)
        { }

        public WorkSheetPrintingForm(MainFormatState mainFormatState, RightType endingDateOverrideRightType)
        {
            InitializeComponent();
            xDocumentPrintingButtonsControl.Focus();

            _mainFormatState = mainFormatState;
            _endingDateOverrideRightType = endingDateOverrideRightType;

            // Initialize presenters and module.

            SelectedActionPrintingForm selectedActionPrintingForm = InitializeSelectedActionPrintingForm();
            // Must run before the DataContext and event lines below, which read Module; the module
            // wraps the inner form's module, so that form is created first.
            InitializeModule(selectedActionPrintingForm);            

            DefaultDialogHostButton = DialogHostButton.None;

            xPrintingChoiceControl.DataContext = Module;
            this.PrepareParamChanged += Module.ActionSelectionPrintingForm_PrepareParamChanged;
            this.Closing += WorkSheetPrintingForm_Closing;
        }

        private void WorkSheetPrintingForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancels closing whenever CloseAll returns false, keeping the dialog open while the
            // presented selection form refuses to close.
            e.Cancel = ! _selectionPresenter.CloseAll();
        }

        #endregion Constructor

        #region Methods

        #region Initialize

        private SelectedActionPrintingForm InitializeSelectedActionPrintingForm()
        {
            _selectionPresenter = new UIContentPresenter(xSelectedEntitiesContentPresenter);

            SelectedActionPrintingForm selectedActionPrintingForm = null;
            
            selectedActionPrintingForm = new SelectedActionPrintingForm(_mainFormatState, _endingDateOverrideRightType);

            _selectionPresenter.Show(selectedActionPrintingForm);

            return selectedActionPrintingForm;
        }

        #region InitializeModule

        
        private void InitializeModule(SelectedActionPrintingForm selectedActionPrintingForm)
        {
            InternalModule = new WorkSheetPrintingModule(selectedActionPrintingForm.Module);
        }

        #endregion InitializeModule

        #endregion Initialize

        #endregion Methods
#pragma warning restore CA1062 // Validate arguments of public methods
    }
}
