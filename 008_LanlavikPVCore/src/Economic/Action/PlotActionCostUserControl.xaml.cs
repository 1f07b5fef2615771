using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Core.Action.InputAction;
using System;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Economic.Action
{
	/// <summary>
	/// User control du résumé des coûts d'une action, affiché dans la detailview d'un action dans "Information économique"
	/// </summary>
	public partial class PlotActionCostUserControl : GroupBox
	{
		/// <summary>
		/// The GroupBox has no content of its own; the constructor only loads the XAML.
		/// </summary>
		public PlotActionCostUserControl()
		{
			InitializeComponent();
		}
	}
}
