/*
 * Hosts the CanadaGAP labels printing dialog. The constructor puts a SelectedPlotForm into a
 * content presenter, wraps that form's module in a CanadaGAPPrintingModule, and creates a default
 * filter module that is read-only when settings are supplied. The form forwards its parameter
 * event and filter-changing events to the module, and cancels closing when the presenter cannot
 * close all its content. The module sets the CanadaGAP labels document kind on itself and on the
 * selected plot module, and resets the respect-supply-label flag whenever the document id changes.
 * It grants that option's right only when CanadaGAPRule accepts the current document's code, and
 * saves the flag through the printing settings service.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Printing;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Progiciel.Windows.Host;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Host;
using System.Windows.Markup;


namespace Lanlavik.PV.Core.Printing.CanadaGAP
{
	/// <summary>
	/// Interaction logic for CanadaGAPPrintingForm.xaml
	/// </summary>
	public partial class CanadaGAPPrintingForm : UIForm
	{
		/// <summary>
		/// Created in InitializeSelectedPlotPrintingForm; the Closing handler calls it.
		/// </summary>
		UIContentPresenter _selectionPresenter;

		/// <summary>
		/// The cast expects InternalModule to have been set by InitializeModule.
		/// </summary>
		public new CanadaGAPPrintingModule Module => (CanadaGAPPrintingModule)InternalModule;

		/// <summary>
		/// With nulls, the selected plot form gets null arguments and the default filter module is
		/// built from null.
		/// </summary>
		public CanadaGAPPrintingForm() : this(null, null) { }

		public CanadaGAPPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
		{
			InitializeComponent();

			// use to initialize focus
			xDocumentPrintingButtonsControl.Focus();

			// Must run before InitializeModule, which needs this form's module, and before Module
			// is used, since Module casts InternalModule.
			SelectedPlotForm selectedPlotPrintingForm = InitializeSelectedPlotPrintingForm(mainFormatState, defaultFilterSettings);
			InitializeModule(selectedPlotPrintingForm);
			DefaultDialogHostButton = DialogHostButton.Cancel;

			if (defaultFilterSettings != null)
				Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(PVContextLevel.Input, defaultFilterSettings, UIModuleBaseOptions.ReadOnly);
			else
				Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(null);

			xPrintingChoiceControl.DataContext = Module;
			PrepareParamChanged += new EventHandler<ParamChangeEventArgs>(Module.PlotSelectionPrintingForm_PrepareParamChanged);
			Closing += new CancelEventHandler(CanadaGAPPrintingForm_Closing);

			// Must come after DefaultFilterModule is assigned, because it binds the control to
			// that module and subscribes to its event.
			InitDefaultFilterModule();
		}

		void CanadaGAPPrintingForm_Closing(object sender, CancelEventArgs e)
		{
			// Closing goes ahead only when CloseAll returns true.
			e.Cancel = !_selectionPresenter.CloseAll();
		}

		SelectedPlotForm InitializeSelectedPlotPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
		{
			_selectionPresenter = new UIContentPresenter(xSelectedEntitiesContentPresenter);
			SelectedPlotForm selectedPlotPrintingForm = null;

			// If Show throws, the new form is disposed before the exception is rethrown; if the
			// constructor throws, there is nothing to dispose.
			try
			{
				selectedPlotPrintingForm = new SelectedPlotForm(mainFormatState, defaultFilterSettings);
				_selectionPresenter.Show(selectedPlotPrintingForm);
			}
			catch
			{
				if (selectedPlotPrintingForm != null)
				{
					selectedPlotPrintingForm.Dispose();
				}
				throw;
			}

			return selectedPlotPrintingForm;
		}

		void InitializeModule(SelectedPlotForm selectedPlotPrintingForm)
		{
			InternalModule = new CanadaGAPPrintingModule(selectedPlotPrintingForm.Module);
		}

		void InitDefaultFilterModule()
		{
			xDefaultFilterSettingsControl.DataContext = Module.DefaultFilterModule;
			// Both override right types are set to RightType.None on the filter control.
			xDefaultFilterSettingsControl.CompaniesOverrideRightType = RightType.None;
			xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = RightType.None;

			Module.DefaultFilterModule.FilterChanging += DefaultFilterModule_FilterChanging;
		}

		void DefaultFilterModule_FilterChanging(object sender, DefaultFilterSettingsChangingEventArgs e)
		{
			Module.DefaultFilterChanging(e.ProposedValue);
		}
	}

	public class CanadaGAPPrintingModule : PlotSelectionPrintingModule
	{
		public CanadaGAPPrintingModule(SelectedPlotModule selectedPlotPrintingModule) : base()
		{
			DocumentKind = DocumentKinds.CanadaGAPLabels;
			// The selected plot module gets the same kind as this module.
			selectedPlotPrintingModule.DocumentKind = DocumentKind;
			SelectedPlotPrintingModule = selectedPlotPrintingModule;
			// The flag starts as true, and the handler below sets it back to true on every
			// DocumentId change, so a value cleared for one document is not carried to the next.
			RespectSupplyLabelBool = true;
			DocumentIdProperty.Changed += DocumentIdProperty_Changed;
		}

		void DocumentIdProperty_Changed(object sender, Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Engine.Printing.DocumentParametersBase, DocumentPrintingModuleBase<Engine.Printing.DocumentParametersBase>, System.Guid> e)
		{
			RespectSupplyLabelBool = true;
		}

		#region RespectSupplyLabelBool

		public bool RespectSupplyLabelBool
		{
			get { return GetValue(RespectSupplyLabelBoolProperty); }
			set { SetValue(RespectSupplyLabelBoolProperty, value); }
		}

		public static readonly Windows.Data.Internal.ViewBase<Engine.Printing.DocumentParametersBase>.ViewValueProperty<CanadaGAPPrintingModule, bool> RespectSupplyLabelBoolProperty = new Windows.Data.Internal.ViewBase<Engine.Printing.DocumentParametersBase>.ViewValueProperty<CanadaGAPPrintingModule, bool>("RespectSupplyLabelBool");

		/// <summary>
		/// Declared as depending on DocumentId; the getter looks up the current document and asks
		/// CanadaGAPRule about its code.
		/// </summary>
		[DependOn("DocumentId")]
		public RightType RespectSupplyLabelRightType
		{
			get
			{
				bool res = CanadaGAPRule.HasRespectLabelRight(GetCurrentDocument(DocumentId).Code);

				// Creation when the rule allows the respect label, otherwise None.
				return res ? RightType.Creation : RightType.None;
			}
		}

		private LookupDocument GetCurrentDocument(Guid docId)
		{
			return InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription).GetEntity(docId);
		}

		#endregion

		protected override void SaveSpecificParameters()
		{
			// Only the document id and the flag are saved; CheckBusinessResult then handles the
			// service's result.
			CanadaGAPPrintingSettings task = new CanadaGAPPrintingSettings()
			{
				DocumentId = DocumentId,
				RespectSupplyLabel = RespectSupplyLabelBool
			};

			BusinessResult res = ServiceModel.ServiceProviderHelper<Engine.Printing.PrintingSettingsService.IPrintingSettingsService>.Instance.SaveCanadaGAPPrintingSettings(task);
			CheckBusinessResult(res);
		}
	}
}
