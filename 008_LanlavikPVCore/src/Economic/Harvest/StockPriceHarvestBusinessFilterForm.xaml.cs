/*
 * Filter form bound to a business filter module. The constructor builds the XAML components, then
 * stores the module as the base's internal module and, after a cast, in a typed field that
 * ClearFilter forwards to.
 */
using System.Windows;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.Windows.Data.Internal;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Economic.Harvest
{
	/// <summary>
	/// Interaction logic for StockPriceHarvestBusinessFilterForm.xaml
	/// </summary>
	public partial class StockPriceHarvestBusinessFilterForm : BusinessFilterForm
	{
		private StockPriceHarvestBusinessFilterModule _filterModule;

		private void InitializeModule(IBusinessFilterModule businessFilterModule)
		{
			base.InternalModule = (IUIModule)businessFilterModule;
			// The cast throws if the module passed in is not a
			// StockPriceHarvestBusinessFilterModule.
			this._filterModule = (StockPriceHarvestBusinessFilterModule)base.InternalModule;
		}

		public StockPriceHarvestBusinessFilterForm(IBusinessFilterModule filterModule)
		: base(filterModule)
		{
			this.InitializeComponent();
			this.InitializeModule(filterModule);
		}

		/// <summary>
		/// Clear filter implementation.
		/// </summary>
		public override void ClearFilter()
		{
			_filterModule.ClearFilter();
		}
	}
}
