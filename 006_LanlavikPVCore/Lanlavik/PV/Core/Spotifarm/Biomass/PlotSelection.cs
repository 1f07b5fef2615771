using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.Fertilizing;

namespace Lanlavik.PV.Core.Spotifarm.Biomass
{
    /// <summary>The fertilising plots of a farm group whose biomass is asked of Spotifarm: one plot sent per fertilising
    /// plot chosen, with the canola weights the product holds for it.</summary>
    public class PlotSelection
    {
        private PlotSelection(int domainId, Guid farmGroupId, List<PlotData> plotsToSend)
        {
            DomainId = domainId;
            FarmGroupId = farmGroupId;
            PlotsToSend = plotsToSend;
        }

        public int DomainId { get; }

        public Guid FarmGroupId { get; }

        public IReadOnlyList<PlotData> PlotsToSend { get; }

        /// <summary>The selection of the fertilising plots given by id and description.</summary>
        public static PlotSelection Create(int domainId, Guid farmGroupId, IEnumerable<(Guid, FertiPlotDescription)> selectedFertiPlots)
        {
            List<PlotData> plots = selectedFertiPlots
                .Select(fertiPlot => new PlotData
                {
                    FertiPlotId = fertiPlot.Item1,
                    PlotId = fertiPlot.Item2.PlotId,
                    Name = fertiPlot.Item2.Name,
                    CanolaFreshWeightBegWinter = fertiPlot.Item2.CanolaFreshWeightBegWinter,
                    CanolaFreshWeightEndWinter = fertiPlot.Item2.CanolaFreshWeightEndWinter
                })
                .ToList();
            return new PlotSelection(domainId, farmGroupId, plots);
        }
    }
}
