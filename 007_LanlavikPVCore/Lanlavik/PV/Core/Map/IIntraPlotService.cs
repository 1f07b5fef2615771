/*
 * Declares the intra-plot operations: finding plots for a data source, resolving a category id by
 * name, loading one plot's intra-plot data, saving plots and variables into a data source, reading
 * its variable codes and deleting. Only FindPlots returns a bare nullable list instead of a
 * BusinessResult, so callers must handle null there.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.IntraPlot;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Contrat du service IntraPlotService
    /// </summary>
    public interface IIntraPlotService
    {
        List<Guid>? FindPlots(Guid intraPlotDataSourceId, PlotFilter filter);

        BusinessResult<Guid> GetIntraPlotCategoryId(string intraPlotCategoryName);

        BusinessResult<IntraPlot> Load(Guid plotId);

        BusinessResult SavePlotsAndVariablesInIntraPlotDatasource(Guid intraPlotDataSourceId, List<Guid> plotIds, List<Guid> variableIds);

        BusinessResult<List<string>> LoadVariableCodes(Guid intraPlotDataSourceId);

        BusinessResult Delete(Guid intraPlotDataSourceId, Guid plotId, Guid intraPlotCategoryd);

        BusinessResult DeleteIntraPlotDataSource(Guid intraPlotDataSourceId, Guid intraPlotCategoryId);
    }
}
