using Lanlavik.Data.FormatState;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Progiciel.Windows.Host;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Host;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Printing.WorkPlan
{
	/// <summary>
	/// Interaction logic for WorkPlanPrintingForm.xaml
	/// </summary>
	public partial class WorkPlanPrintingForm: UIForm
	{
		#region [ Members ]

		private UIContentPresenter _selectionPresenter;
		private MainFormatState _mainFormatState;
		private RightType _endingDateOverrideRightType;

		#endregion [ Members ]

		#region [ Properties ]

		/// <summary>
		/// Gets module
		/// </summary>
		public WorkPlanPrintingModule Module
		{
			get { return (WorkPlanPrintingModule)InternalModule; }
		}

		#endregion [ Properties ]

		#region [ Constructors ]

		/// <summary>
		/// Initializes a new instance of the <see cref="WorkPlanPrintingForm"/> class.
		/// </summary>
		public WorkPlanPrintingForm()
		: this(null, RightType.None)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WorkPlanPrintingForm"/> class.
		/// </summary>
		/// <param name="mainFormatState">State of the main format.</param>
		/// <param name="endingDateOverrideRightType">The ending date override right type.</param>
		public WorkPlanPrintingForm(MainFormatState mainFormatState, RightType endingDateOverrideRightType)
		{
			InitializeComponent();

			xDocumentPrintingButtonsControl.Focus();

			// Stored before the selection form is built, since
			// InitializeSelectedActionPrintingForm reads both fields.
			_mainFormatState = mainFormatState;
			_endingDateOverrideRightType = endingDateOverrideRightType;

			// The selection form must exist before the module, which wraps the selection form's
			// own module.
			SelectedActionPrintingForm selectedActionPrintingForm = InitializeSelectedActionPrintingForm();
			
			InitializeModule(selectedActionPrintingForm);

            // Toolbar buttons
            DefaultDialogHostButton = DialogHostButton.None;

			// Bound after InitializeModule, because Module reads InternalModule.
			xPrintingChoiceControl.DataContext = Module;

			PrepareParamChanged += Module.ActionSelectionPrintingForm_PrepareParamChanged;
            Closing += WorkPlanPrintingForm_Closing;
		}

		private void WorkPlanPrintingForm_Closing(object sender, CancelEventArgs e)
		{
			// Closing is cancelled when any hosted form in the selection tab refuses to close.
			e.Cancel = !_selectionPresenter.CloseAll();
		}

		/// <summary>
		/// Initializes selected action printing form.
		/// </summary>
		/// <returns>SelectedActionPrintingForm</returns>
		private SelectedActionPrintingForm InitializeSelectedActionPrintingForm()
		{
			// Created first so the action selection form can be hosted in the selection tab.
			_selectionPresenter = new UIContentPresenter(xSelectedEntitiesContentPresenter);

			SelectedActionPrintingForm selectedActionPrintingForm = null;
			
			selectedActionPrintingForm = new SelectedActionPrintingForm(_mainFormatState, _endingDateOverrideRightType);
			_selectionPresenter.Show(selectedActionPrintingForm);
			
			return selectedActionPrintingForm;
		}

		/// <summary>
		/// Initializes the module.
		/// </summary>
		/// <param name="selectedActionPrintingForm">The selected action printing form.</param>
		private void InitializeModule(SelectedActionPrintingForm selectedActionPrintingForm)
		{
			InternalModule = new WorkPlanPrintingModule(selectedActionPrintingForm.Module);
		}

		#endregion [ Constructors ]
	}
} 
