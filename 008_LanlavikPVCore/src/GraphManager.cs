using IW;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Graph;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Map.Config.ConfigMap;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.Graph;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Lanlavik.Data;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core
{
	/// <summary>
	/// GraphManager deal with all graph related tasks, included loads graph frames, go to bubble views.
	/// Each PlotModule instance has an unique GraphManager
	/// </summary>
	public class GraphManager
	{
		#region fields        

		/// <summary>
		/// Popup controls keyed by plot id, so each plot reuses the popup created on its first
		/// display until ClearCache empties the map.
		/// </summary>
		private Dictionary<Guid, PlotGraphPopupControl> _graphSupports = null;
		private readonly InputPlotModule _hostModule = null;

		#endregion

		#region Properties

		public Graph DefaultGraph
		{
			get
			{
				// Reads the chart of the legend matching the active theme variable; First throws
				// when no legend entry has that id.
				return (Graph)_hostModule.SheetModule.ActiveSheet.MapSheetSettings.LegendGraphSettings
					.First(item => item.LegendId == _hostModule.SheetModule.ActiveSheet.MapSheetSettings.ThemeVariableId).ChartId.Value;
			}
			set
			{
				// Only a changed value is written, so repeated assignments do not start a new edit
				// on the sheet.
				if (DefaultGraph != value)
				{
					// The chart id is written without raising an edit, and the sheet edit is
					// started once, on the next line.
					_hostModule.SheetModule.ActiveSheet.MapSheetSettings.LegendGraphSettings
						.First(item => item.LegendId == _hostModule.SheetModule.ActiveSheet.MapSheetSettings.ThemeVariableId).SetValueWithoutEdit(Map.Config.ConfigMap.ConfigMap.LegendChartView.ChartIdProperty, (int)value);
					_hostModule.SheetModule.BeginEdit();
				}
			}
		}
		#endregion

		/// <summary>
		/// Shows the graph popup of the current plot when it is a grass or forage plot
		/// </summary>
		public void ShowGraphes()
		{
			PlotGraphPopupControl hostWindow = null;
			// The popup is opened later through the dispatcher, so the test of the plot kind and
			// the current item happen when the queued action runs, not when this method is called.
			Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() =>
			{
				// Kind is a flag set: a plot carrying either the Grass or the Forage bit gets a
				// popup, any other kind is ignored.
				if ((_hostModule.CurrentItems.CurrentItem.PlotCrop.PVPlotKind & PVPlotKinds.Grass) == PVPlotKinds.Grass
					|| (_hostModule.CurrentItems.CurrentItem.PlotCrop.PVPlotKind & PVPlotKinds.Forage) == PVPlotKinds.Forage)
				{
					if (_graphSupports.TryGetValue(_hostModule.CurrentItems.CurrentItem.Id, out hostWindow) == false)
					{
						hostWindow = new PlotGraphPopupControl(_hostModule);
						_graphSupports.Add(_hostModule.CurrentItems.CurrentItem.Id, hostWindow);
					}

					// The chart is set on every show, so a reused popup follows the default chart
					// even if it changed since the popup was created.
					hostWindow.CurrentGraph = DefaultGraph.GetResourceId();

					(hostWindow.FindName("xPlotGraphPopup") as Popup).IsOpen = true;
				}
			}));
		}



		/// <summary>
		/// Creates the only instance of this class
		/// </summary>
		/// <param name="module">plot module that owns this instance</param>
		public GraphManager(InputPlotModule module)
		{
			_hostModule = module;
			_graphSupports = new Dictionary<Guid, PlotGraphPopupControl>();
		}

		public void ClearCache()
		{
			if (_graphSupports != null)
			{
				_graphSupports.Clear();
			}
		}
	}
}
