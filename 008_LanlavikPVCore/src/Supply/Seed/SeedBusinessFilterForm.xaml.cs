using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Supply.Seed
{
	/// <summary>
	/// Logique d'interaction pour SeedBusinessFilterForm.xaml
	/// </summary>
	public partial class SeedBusinessFilterForm : BusinessFilterForm
	{
		private SeedBusinessFilterModule _filterModule;

		private void InitializeModule(IBusinessFilterModule businessFilterModule)
		{
			this.InternalModule = (IUIModule)businessFilterModule;

			this._filterModule = (SeedBusinessFilterModule)this.InternalModule;
		}

		public SeedBusinessFilterForm(IBusinessFilterModule filterModule)
			: base(filterModule)
		{
			this.InitializeComponent();

			this.InitializeModule(filterModule);
		}

		protected override void SaveFilter()
		{
			this._filterModule.SaveFilter();
		}

		public override void ClearFilter()
		{
			this._filterModule.ClearFilter();
		}
	}

	public class SeedBusinessFilterNotifierEventArgs : BusinessFilterNotifierEventArgs
	{
		public bool IsBotanicalSpeciesChanged { get; set; }
	}
}
