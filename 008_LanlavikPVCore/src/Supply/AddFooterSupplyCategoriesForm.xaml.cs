/*
 * Binds a UI form to a newly built AddFooterSupplyCategoriesModule and exposes it through a typed
 * Module property stored in the base InternalModule.
 */
namespace Lanlavik.PV.Core.Supply
{
	public partial class AddFooterSupplyCategoriesForm : Lanlavik.Progiciel.Windows.UIForm
	{
		private void InitializeModule()
		{
			this.Module = new Lanlavik.PV.Core.Supply.AddFooterSupplyCategoriesModule();
		}

		/// <summary>
		/// Access to module
		/// </summary>
		public new Lanlavik.PV.Core.Supply.AddFooterSupplyCategoriesModule Module
		{
			get
			{
				return (Lanlavik.PV.Core.Supply.AddFooterSupplyCategoriesModule)this.InternalModule;
			}
			set
			{
				this.InternalModule = value;
			}
		}		

		/// <summary>
		/// Constructor
		/// </summary>
		public AddFooterSupplyCategoriesForm()
		{
			InitializeComponent();
			// Runs after InitializeComponent, so the module is attached only once the form's
			// components exist.
			InitializeModule();
		}
	 
	}
}
