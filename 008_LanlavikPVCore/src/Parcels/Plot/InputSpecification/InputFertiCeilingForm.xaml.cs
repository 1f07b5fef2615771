/*
 * WPF form that creates an InputFertiCeilingModule in its constructor and loads fertilization
 * ceilings through it, using a default filter at standard info level.
 */
using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common.Fertilizing.FertiCeiling;

namespace Lanlavik.PV.Core.Parcels.Plot.InputSpecification
{
	/// <summary>
	/// Logique d'interaction pour InputFertiCeilingForm.xaml
	/// </summary>
	public partial class InputFertiCeilingForm : UIEntityForm.UIEntityForm
	{
		private void InitializeModule()
		{
			this.Module = new InputFertiCeilingModule();
		}
		public new InputFertiCeilingModule Module
		{
			get
			{
				return (InputFertiCeilingModule)this.InternalModule;
			}
			set
			{
				// The same instance goes into both base slots, and the getter reads InternalModule
				// back with a cast.
				this.InternalPVModule = value;
				this.InternalModule = value;
			}
		}

		#region Public methods
		public InputFertiCeilingForm()
		{
			InitializeComponent();
			// Runs after InitializeComponent, so the module is attached after the XAML content is
			// built.
			InitializeModule();
		}
		#endregion

		#region Protected methods
		/// <summary>
		/// Returns the module's load result unchanged.
		/// </summary>
		protected override bool LoadData()
		{
			// Chargement des plafonds de fertilisation
			return  Module.LoadData(new FertiCeilingFilter(), FertiCeilingInfoLevel.StandardInfo);
		}
		#endregion
	}
}
