using System.Windows;
using Lanlavik.Windows.Host;

namespace Lanlavik.PV.Core.Third.Farm
{
	/// <summary>
	/// Interaction logic for DeleteFarmDataForm.xaml
	/// </summary>
	public partial class DeleteFarmDataForm
	{
		#region Properties

		/// <summary>
		/// Module of the form
		/// </summary>
		public DeleteFarmDataModule Module { get { return (DeleteFarmDataModule)this.InternalModule; } set { this.InternalModule = value; } }

		#endregion Properties

		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		public DeleteFarmDataForm()
		{
			// The module is built after InitializeComponent and before the button handler is
			// attached, so any click reaches an existing module.
			this.InitializeComponent();

			this.InitializeModule();

			//Add event on Button click
			this.DialogButtonClick += this.UIFormBase_DialogButtonClick;
		}

		#endregion Constructor

		#region Event

		/// <summary>
		/// Method called when a button of the <see cref="UIForm"/> is clicked
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">Arguments of the event <see cref="DialogHostButtonClickEventArgs"/></param>
		private void UIFormBase_DialogButtonClick(object sender, DialogHostButtonClickEventArgs e)
		{
			// Deletion runs only on Ok. Every other dialog result closes the form without deleting
			// anything.
			if (e.DialogResult == Lanlavik.Windows.DialogResult.Ok)
			{
				this.Module.DeleteFarmData();
			}
		}

		#endregion Event

		#region Private methods

		/// <summary>
		/// Initialize the module
		/// </summary>
		private void InitializeModule()
		{
			// Set through the Module setter, which stores the instance in InternalModule.
			this.Module = new DeleteFarmDataModule();
		}

		#endregion Private methods
	}
}
