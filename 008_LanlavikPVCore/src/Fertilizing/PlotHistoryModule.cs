using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// The history of a plot shown from the fertilizing screen: the plot it continues from the harvest year before and
    /// the crops of the years before it, read as the plot screen reads it.
    /// </summary>
    public class PlotHistoryModule : UIListModule<PlotHistory, PlotHistoryView>
    {
        private readonly Guid _plotId;
        private readonly Guid? _previousPlotId;
        private readonly LookupHarvestYear _harvestYear;

        /// <summary>
        /// Creates the module of the history of a plot.
        /// </summary>
        /// <param name="plotId">The plot</param>
        /// <param name="previousPlotId">The same plot in the harvest year before; with none the history is empty</param>
        /// <param name="harvestYear">The harvest year of the plot</param>
        public PlotHistoryModule(Guid plotId, Guid? previousPlotId, LookupHarvestYear harvestYear)
            : base(UIModuleBaseOptions.ReadOnly)
        {
            _plotId = plotId;
            _previousPlotId = previousPlotId;
            _harvestYear = harvestYear;
        }

        /// <summary>
        /// Loads the history of the plot; its year code is the year before the plot's harvest year (2024 gives 2023).
        /// </summary>
        internal void LoadData()
        {
            var plot = new Lanlavik.PV.Common.Parcels.Plot.Plot { Id = _plotId, PlotHistory = new PlotHistory { YearCode = _harvestYear.YearId - 1 } };
            plot.PlotDescription.PreviousPlotId = _previousPlotId;

            PlotHistory plotHistory = InstanceOf<IInputPlotService>().LoadPlotHistory(plot, out BusinessResult businessResult);
            if (CheckBusinessResult(businessResult) && plotHistory != null)
            {
                SetEntities(new[] { plotHistory });
            }
        }
    }
}
