using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.List.Unit.InputUnit;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.List.Unit
{
	/// <summary>
	///  InputUnit type details form.
	/// </summary>
	public partial class InputUnitForm
	{
		#region Constructor & Initialization

		/// <summary>
		/// Initializes a new instance of the <see cref="InputUnitForm"/> class.
		/// </summary>
		public InputUnitForm()
		{
			InitializeComponent();
			InitializeModule();
		}

		/// <summary>
		/// The module must exist before LoadData runs, since LoadData only forwards to
		/// Module.LoadData.
		/// </summary>
		private void InitializeModule()
		{
			// Nous instancions ici la liste principale. Une fois les données chargées 
			// par la méthode LoadData elle pourra être affectée à un ListContainer
			Module = new InputUnitModule();
		}

		/// <summary>
		/// Module Interface for ViewModel connectivity
		/// </summary>
		public InputUnitModule Module
		{
			get { return (InputUnitModule)InternalModule; }
			// Both base slots get the same instance; the getter reads InternalModule, so setting
			// only InternalPVModule would make Module return something else.
			set { InternalPVModule = value; InternalModule = value; }
		}

		#endregion

		#region Data loading

		protected override bool LoadData()
		{
			// Load failures are reported by the module through CheckBusinessResult, so the form
			// always reports success here.
			Module.LoadData();
			return true;
		}

		#endregion
        
	}
}
