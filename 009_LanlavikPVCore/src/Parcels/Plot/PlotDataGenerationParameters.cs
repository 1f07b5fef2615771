using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.TestUtils;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// PlotDataGenerationParameters
    /// </summary>
    public class PlotDataGenerationParameters : DataGenerationParameters<InputPlotModule, Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView>
    {
    }
}
