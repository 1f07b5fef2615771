using System.Windows;
using Lanlavik.Data;
using Lanlavik.Windows;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Rights;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.Rights;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Core.List.Unit.InputUnit
{
	/// <summary>
	/// Formulaire associé à la vue UnitView
	/// </summary>
	public class InputUnitForm : UnitViewForm
	{
		/// <summary>
		/// Constructeur par défaut.
		/// </summary>
		public InputUnitForm()
		{
		}
	}
}
