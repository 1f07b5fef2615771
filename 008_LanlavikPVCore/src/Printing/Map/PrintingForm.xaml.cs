/*
 * Builds a map printing dialog for one MapKind. The constructor binds four private flag properties
 * one way to HasTitle, HasSubtitle, HasTechnician and HasLegends from the data context, and sets a
 * localized title. It then shows a kind-specific selection form in a content presenter and wraps
 * that form's module, with the printing-zone form's module, in a PrintingModule. Printing
 * parameter changes are forwarded to that module's Setup, and closing is cancelled unless the
 * presenter closes all of its content. PageDimensionToString turns page-size values into localized
 * display strings.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Serialization;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Right;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Progiciel.Windows.Host;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Host;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Printing.Map
{
	public partial class PrintingForm : UIForm
	{
		public PrintingForm(MapKind mapKind)
		{
			// Required to initialize variables
			InitializeComponent();
			// Each flag follows its data-context boolean. Its change callback then attaches or
			// detaches the matching text or legend binding, so a field shows data only while its
			// flag is true.
			SetBinding(TitleCheckedProperty, new Binding("HasTitle") {Mode = BindingMode.OneWay});
			SetBinding(SubtitleCheckedProperty, new Binding("HasSubtitle") {Mode = BindingMode.OneWay});
			SetBinding(TechnicianCheckedProperty, new Binding("HasTechnician") {Mode = BindingMode.OneWay});
			SetBinding(LegendCheckedProperty, new Binding("HasLegends") {Mode = BindingMode.OneWay});

			// For any customer kind other than Standard, the technician group is collapsed through
			// FunctionManager rather than by setting Visibility directly.
			if (FunctionManagerClientHelper.GetSolutionCustomerKind() != CustomerKind.Standard)
				FunctionManager.SetOverrideVisibility(xTechnicianGroup, Visibility.Collapsed);
			// Calling with false clears any binding on the legend, title, subtitle and technician
			// controls so they start unbound. Property-changed callbacks fire only on a value
			// change, so the default false alone would not run them.
			LegendCheckChanged(false);
			TitleCheckChanged(false);
			SubtitleCheckChanged(false);
			TechnicianCheckChanged(false);

			// An unsupported kind throws here, before any selection form is created.
			SetTitle(mapKind);

			_selectionPresenter = new UIContentPresenter(xSelectedEntitiesContentPresenter);

			// Each branch creates the matching selection form, shows it in the presenter and
			// assigns InternalModule. Module and MapKind read InternalModule, so they can be used
			// only after this switch.
			switch (mapKind)
			{
				case MapKind.Plot:
					InitPlot();
					break;

				case MapKind.SpreadingUnit:
					InitSpreadingUnit();
					break;

				case MapKind.CadastralPlot:
					InitCadastralPlot();
					break;

				case MapKind.Islet:
					InitIslet();
					break;

				case MapKind.SoilAnalysis:
					InitSoilAnalysis();
					break;

				default:
					throw new NotImplementedException();
			}
			// This is subscribed last, after InternalModule is assigned, so the handler's
			// Module.Setup call cannot run against an unset module.
			PrepareParamChanged += PrintingForm_PrepareParamChanged;
		}

		/// <summary>
		/// The selection form is disposed only when showing it fails; once shown it stays in the
		/// presenter and the module keeps its module. The other Init methods share this pattern.
		/// </summary>
		private void InitPlot()
		{
			SelectedPlotForm selectedPlotForm = new SelectedPlotForm();
			try
			{
				// Only the plot selection gets a DocumentKind, PlotMap, and it is set before the
				// form is shown.
				selectedPlotForm.Module.DocumentKind = DocumentKinds.PlotMap;
				_selectionPresenter.Show(selectedPlotForm);

				InternalModule = new PrintingModule(MapKind.Plot, selectedPlotForm.Module, xSelectedPrintingZoneForm.Module);
			}
			catch
			{
				selectedPlotForm.Dispose();
				throw;
			} 
		}

		private void InitSpreadingUnit()
		{
			SelectedSpreadingUnitForm selectedSpreadingUnitForm = new SelectedSpreadingUnitForm();
			try
			{
				_selectionPresenter.Show(selectedSpreadingUnitForm);
				InternalModule = new PrintingModule(MapKind.SpreadingUnit, selectedSpreadingUnitForm.Module, xSelectedPrintingZoneForm.Module);
			}
			catch
			{
				selectedSpreadingUnitForm.Dispose();
				throw;
			}
		}

		private void InitCadastralPlot()
		{
			// The cadastral plot selection form is the only one built with a constructor argument,
			// and it receives null here.
			SelectedCadastralPlotForm selectedCadastralPlotForm = new SelectedCadastralPlotForm(null);
			try
			{
				_selectionPresenter.Show(selectedCadastralPlotForm);
				InternalModule = new PrintingModule(MapKind.CadastralPlot, selectedCadastralPlotForm.Module, xSelectedPrintingZoneForm.Module);
			}
			catch
			{
				selectedCadastralPlotForm.Dispose();
				throw;
			}
		}

		private void InitIslet()
		{
			SelectedIsletForm selectedIsletForm = new SelectedIsletForm();
			try
			{
				_selectionPresenter.Show(selectedIsletForm);
				InternalModule = new PrintingModule(MapKind.Islet, selectedIsletForm.Module, xSelectedPrintingZoneForm.Module);
			}
			catch
			{
				selectedIsletForm.Dispose();
				throw;
			}
		}

		private void InitSoilAnalysis()
		{
			SelectedSoilAnalysisForm selectedSoilAnalysisForm = new SelectedSoilAnalysisForm();
			try
			{
				_selectionPresenter.Show(selectedSoilAnalysisForm);
				InternalModule = new PrintingModule(MapKind.SoilAnalysis, selectedSoilAnalysisForm.Module, xSelectedPrintingZoneForm.Module);
			}
			catch
			{
				selectedSoilAnalysisForm.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Maps each MapKind to a resource key suffix. For example, Plot becomes
		/// "Core.Printing.MapPrintingForm.PlotFormTitle". It accepts the same five kinds as the
		/// constructor's switch.
		/// </summary>
		private void SetTitle(MapKind mapKind)
		{
			string s;
			switch (mapKind)
			{
				case MapKind.Plot:
					s = "PlotFormTitle";
					break;

				case MapKind.SpreadingUnit:
					s = "SpreadingUnitFormTitle";
					break;

				case MapKind.Islet:
					s = "IsletFormTitle";
					break;

				case MapKind.SoilAnalysis:
					s = "SoilAnalysisFormTitle";
					break;

				case MapKind.CadastralPlot:
					s = "CadastralPlotFormTitle";
					break;

				default:
					throw new NotImplementedException();
			}
			Title = ApplicationResources.Instance.GetString("Core.Printing.MapPrintingForm." + s);
		}

		public override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// The close is cancelled when CloseAll returns false.
			e.Cancel = !_selectionPresenter.CloseAll();
		}

		private void PrintingForm_PrepareParamChanged(object sender, ParamChangeEventArgs e)
		{
			// The event's Param is cast to DocumentPrintingParameters, and any other type throws
			// InvalidCastException. Setup also resets the selection and zone modules.
			Module.Setup((DocumentPrintingParameters) e.Param);
		}

		#region Properties
		public MapKind MapKind
		{
			get  { return Module.MapKind; }
		}
		public PrintingModule Module
		{
			// This cast reads InternalModule, which stays unset until the constructor's Init
			// branch assigns it.
			get { return (PrintingModule) InternalModule; }
		}
		#endregion

		#region Fields

		/// <summary>
		/// Hosts the selection form in xSelectedEntitiesContentPresenter. It is created before any
		/// Init method runs, because each of them shows its form through it.
		/// </summary>
		UIContentPresenter _selectionPresenter;
		#endregion

		#region Regie

		#region LegendChecked (private DependencyProperty)

		/// <summary>
		/// Defaults to false. The static callback routes each value change to this instance's
		/// LegendCheckChanged.
		/// </summary>
		static readonly DependencyProperty LegendCheckedProperty = DependencyProperty.Register("LegendChecked", typeof(bool), typeof(PrintingForm), new PropertyMetadata(false, (o, e) => ((PrintingForm)o).LegendCheckChanged((bool)e.NewValue)));

		private bool LegendChecked
		{
			get { return (bool)GetValue(LegendCheckedProperty); }
			set { SetValue(LegendCheckedProperty, value); }
		}
		private void LegendCheckChanged(bool newValue)
		{
			// Clearing first means a call with true leaves exactly one fresh binding, and a call
			// with false leaves ItemsSource unbound.
			BindingOperations.ClearBinding(xLegend, ItemsControl.ItemsSourceProperty);
			if (newValue)
				BindingOperations.SetBinding(xLegend, ItemsControl.ItemsSourceProperty, new Binding("Legends"));
		}

		#endregion

		#region TitleChecked (private DependencyProperty)

		static readonly DependencyProperty TitleCheckedProperty = DependencyProperty.Register("TitleChecked", typeof(bool), typeof(PrintingForm), new PropertyMetadata(false, (o, e) => ((PrintingForm)o).TitleCheckChanged((bool)e.NewValue)));

		private bool TitleChecked
		{
			get { return (bool)GetValue(TitleCheckedProperty); }
			set { SetValue(TitleCheckedProperty, value); }
		}
		/// <summary>
		/// The parameter is nullable, and only an explicit true binds, so null is treated like
		/// false.
		/// </summary>
		private void TitleCheckChanged(bool? newValue)
		{
			BindingOperations.ClearBinding(xTitle, TextBox.TextProperty);
			if (newValue == true)
				BindingOperations.SetBinding(xTitle, TextBox.TextProperty, new Binding("Title"));
		}

		#endregion

		#region SubtitleChecked (private DependencyProperty)

		static readonly DependencyProperty SubtitleCheckedProperty = DependencyProperty.Register("SubtitleChecked", typeof(bool?), typeof(PrintingForm), new PropertyMetadata(false, (o, e) => ((PrintingForm)o).SubtitleCheckChanged((bool)e.NewValue)));

		private bool SubtitleChecked
		{
			get { return (bool)GetValue(SubtitleCheckedProperty); }
			set { SetValue(SubtitleCheckedProperty, value); }
		}
		private void SubtitleCheckChanged(bool newValue)
		{
			BindingOperations.ClearBinding(xSubtitle, TextBox.TextProperty);
			if (newValue)
				BindingOperations.SetBinding(xSubtitle, TextBox.TextProperty, new Binding("Subtitle"));
		}

		#endregion

		#region TechnicianChecked (private DependencyProperty)

		static readonly DependencyProperty TechnicianCheckedProperty = DependencyProperty.Register("TechnicianChecked", typeof(bool), typeof(PrintingForm), new PropertyMetadata(false, (o, e) => ((PrintingForm)o).TechnicianCheckChanged((bool)e.NewValue)));

		private bool TechnicianChecked
		{
			get { return (bool)GetValue(TechnicianCheckedProperty); }
			set { SetValue(TechnicianCheckedProperty, value); }
		}
		/// <summary>
		/// Works the same way as the other flags: clear first, then bind Technician only while the
		/// flag is true.
		/// </summary>
		private void TechnicianCheckChanged(bool newValue)
		{
			BindingOperations.ClearBinding(xTechnician, TextBox.TextProperty);
			if (newValue)
				BindingOperations.SetBinding(xTechnician, TextBox.TextProperty, new Binding("Technician"));
		}

		#endregion
		#endregion
	}

	/// <summary>
	/// Converts a PageDimensions value to localized text and returns null for null. For example, A3
	/// looks up "Core.Printing.MapPrintingForm.A3Dimensions". Values other than A0 to A4 throw
	/// NotImplementedException.
	/// </summary>
	public class PageDimensionToString : System.Windows.Data.IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
				return null;

			PageDimensions pageDimension = (PageDimensions)value;
			string s;
			switch (pageDimension)
			{
				case PageDimensions.A4:
					s = "A4Dimensions";
					break;

				case PageDimensions.A3:
					s = "A3Dimensions";
					break;

				case PageDimensions.A2:
					s = "A2Dimensions";
					break;

				case PageDimensions.A1:
					s = "A1Dimensions";
					break;

				case PageDimensions.A0:
					s = "A0Dimensions";
					break;

				default:
					throw new NotImplementedException();
			}
			return ApplicationResources.Instance.GetString("Core.Printing.MapPrintingForm." + s);
		}


		/// <summary>
		/// Supports one-way conversion only.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
