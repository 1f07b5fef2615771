/*
 * Code-behind for a WPF business-filter form: the constructor loads the XAML, then binds the given
 * module, and ClearFilter hands the reset to the fertilization plot filter module.
 */
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Core.Fertilizing
{
	/// <summary>
	/// Логика взаимодействия для FertiPlotBusinessFilterForm.xaml
	/// </summary>
	public partial class FertiPlotBusinessFilterForm : BusinessFilterForm
	{
		private FertiPlotBusinessFilterModule _filterModule;

		private void InitializeModule(IBusinessFilterModule businessFilterModule)
		{
			InternalModule = (IUIModule)businessFilterModule;
			// The module is kept twice: InternalModule for the base form, _filterModule typed for
			// ClearFilter; a module of another type throws InvalidCastException here.
			_filterModule = (FertiPlotBusinessFilterModule)InternalModule;
		}

		public FertiPlotBusinessFilterForm(IBusinessFilterModule filterModule)
			: base(filterModule)
		{
			InitializeComponent();
			InitializeModule(filterModule);
		}

		public override void ClearFilter()
		{
			_filterModule.ClearFilter();
		}
	}
}
