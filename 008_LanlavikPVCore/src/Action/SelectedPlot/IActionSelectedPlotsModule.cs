/*
 * Object provider that also exposes the plot unit for selected action plots.
 */
using Lanlavik.PV.Common.List.Unit;

namespace Lanlavik.PV.Core.Action.SelectedPlot
{
	public interface IActionSelectedPlotsModule : Lanlavik.ComponentModel.IObjectProvider
	{
		LookupUnit PlotUnit { get; }
	}
}
