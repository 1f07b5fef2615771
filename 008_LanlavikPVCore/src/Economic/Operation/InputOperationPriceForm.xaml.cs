/*
 * Hosts the operation price entry form and ties it to an InputOperationPriceModule, which it
 * creates at construction. Loading asks the module first and then the base form. When the form is
 * shown, it refreshes its data once if the module has flagged that it needs it. The module's
 * business filter module is passed to the filter form.
 */
using System.Windows.Controls;
using System.Windows;

using Lanlavik.PV.Common.Parcels;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Rights;
using BF= Lanlavik.PV.Core.BusinessFilter;

namespace Lanlavik.PV.Core.Economic.Operation
{
	/// <summary>
	/// Logique d'interaction pour InputOperationPriceForm.xaml
	/// </summary>
	public partial class InputOperationPriceForm : UIEntityForm.UIEntityForm
	{
		#region Initialisation formulaire

		private void InitializeModule()
		{
			Module = new InputOperationPriceModule();
		}

		public new InputOperationPriceModule Module
		{
			get
			{
				return (InputOperationPriceModule)InternalModule;
			}
			set
			{
				// The same module is stored in both base slots, so the getter can cast
				// InternalModule back to this type.
				InternalModule = value;
				InternalPVModule = value;
			}
		}

		public InputOperationPriceForm()
		{
			InitializeComponent();
			InitializeModule();

			//On reset les droit de la zone de navigation  car en visu global je ne doit pas pouvoir intérragir avec la liste des parcelle
			FunctionManager.SetOverrideVisibility(Navigator, Visibility.Hidden);
			FunctionManager.SetOverrideRightType(Navigator, Lanlavik.Rights.RightType.Undefined);

			this.Loaded += InputOperationPriceForm_Loaded;
		}

		protected override bool LoadData()
		{
			// The && short-circuits, so base.LoadData runs only when Module.LoadData returns true.
			return Module.LoadData() && base.LoadData();
		}

		private void InputOperationPriceForm_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			if (this.Module != null)
			{
				if (this.Module.NeedRefresh)
				{
					ActualizeDataCommand.Execute(null, null);
					// The flag is cleared so that a later Loaded event does not refresh the data
					// again.
					this.Module.NeedRefresh = false;
				}
			}
		}

		protected override BF.BusinessFilterForm GetBusinessFilterForm()
		{
			return new OperationPriceBusinessFilterForm(Module.BusinessFilterModule);
		}

		#endregion
	}
}
