/*
 * Intra-plot service operations that mostly delegate to IntraPlotDalService and gather outcomes in
 * BusinessResult objects through Merge, checking IsSuccess before each later step. A missing
 * category is created on demand, plots and variables are saved on one data-access session,
 * deleting a data source also removes its category once it is empty, and CutAndMergeIntraPlot
 * reattaches replacement plots to the data sources that held the deleted ones, on a connection the
 * caller supplies.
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
    public class IntraPlotService : ServiceBase, IIntraPlotService
    {
        #region Load
        public List<Guid>? FindPlots(Guid intraPlotDataSourceId, PlotFilter filter)
        {
            // Passes null for the connection, unlike CutAndMergeIntraPlot, which hands over its
            // own.
            return IntraPlotDalService.FindPlots(intraPlotDataSourceId, filter, null);
        }

        public BusinessResult<Guid> GetIntraPlotCategoryId(string intraPlotCategoryName)
        {
            BusinessResult<Guid> businessResult = IntraPlotDalService.GetIntraPlotCategoryIdByName(intraPlotCategoryName);

            // A successful lookup with no id means the name is unknown, so a category is created
            // with a fresh Guid; a failed lookup is returned unchanged.
            if (businessResult.IsSuccess && businessResult.Value.IsNullOrEmpty())
            {
                IntraPlotCategory intraPlotCategory = new IntraPlotCategory();
                intraPlotCategory.Id = Guid.NewGuid();
                intraPlotCategory.Name = intraPlotCategoryName;
                BusinessResult result = IntraPlotDalService.CreateIntraPlotCategory(intraPlotCategory);

                // Merging folds any creation error into the lookup result, so the new id is
                // returned only when the insert succeeded.
                businessResult.Merge(result);
                if (businessResult.IsSuccess)
                {
                    businessResult.Value = intraPlotCategory.Id;
                }
            }

            return businessResult;
        }

        public BusinessResult<IntraPlot> Load(Guid plotId)
        {
            return IntraPlotDalService.Load(plotId, null);
        }

        public BusinessResult SavePlotsAndVariablesInIntraPlotDatasource(Guid intraPlotDataSourceId, List<Guid> plotIds, List<Guid> variableIds)
        {
            BusinessResult br = new BusinessResult();
            // Both writes use s.Connection; variables are not attempted if the plot save failed,
            // and Complete is reached only when both succeeded.
            using (DataAccessSession<SqlDataExceptionHandlerIntraPlot> s = new DataAccessSession<SqlDataExceptionHandlerIntraPlot>(br))
            {
                br.Merge(IntraPlotDalService.SavePlotsInIntraPlotDatasource(intraPlotDataSourceId, plotIds, s.Connection));

                if (br.IsSuccess)
                    br.Merge(IntraPlotDalService.AddVariableIdsToIntraPlotDataSource(intraPlotDataSourceId, variableIds, s.Connection));

                if (br.IsSuccess)
                    s.Complete();
            }
            return br;
        }

        public BusinessResult<List<string>> LoadVariableCodes(Guid intraPlotDataSourceId)
        {
            return IntraPlotDalService.LoadVariableCodes(intraPlotDataSourceId);
        }
        #endregion Load

        #region Delete
        public BusinessResult Delete(Guid intraPlotDataSourceId, Guid plotId, Guid intraPlotCategoryd)
        {
            BusinessResult result = new BusinessResult();
            result.Merge(IntraPlotDalService.Delete(intraPlotDataSourceId, plotId, intraPlotCategoryd));
            // Runs after the delete whatever its outcome, with result passed in and no connection
            // of its own.
            IntraPlotRasterDalService.DeleteUnusedRasterWithTiles(null, result);
            return result;
        }
        public BusinessResult DeleteIntraPlotDataSource(Guid intraPlotDataSourceId, Guid intraPlotCategoryId)
        {
            BusinessResult result = new BusinessResult();
            result.Merge(IntraPlotDalService.DeleteIntraPlot(intraPlotDataSourceId));

            if (result.IsSuccess)
            {
                //Supression d'un intraPlot peut créer un orphelin dans IntraPlotCategory
                BusinessResult<bool> hasCategoryResult = IntraPlotDalService.HasIntraPlotInCategory(intraPlotCategoryId);
                result.Merge(hasCategoryResult);
                // The category is removed only when the check itself succeeded and found no
                // intra-plot left in it.
                if (result.IsSuccess && !hasCategoryResult.Value)
                {
                    result.Merge(IntraPlotDalService.DeleteIntraPlotCategory(intraPlotCategoryId));
                }
            }

            return result;
        }

        public static BusinessResult CutAndMergeIntraPlot(List<Guid> deletedPlotIds, HashSet<Guid> newPlotIds, ConnectBase connect)
        {

            BusinessResult result = new BusinessResult();

            //Recuperation des ids des sources d'intraPlot affectés
            BusinessResult<List<Guid>> intraPlotDataSourceIds = IntraPlotDalService.LoadIntraPlotDataSourceIds(deletedPlotIds, connect);
            result.Merge(intraPlotDataSourceIds);
            if (intraPlotDataSourceIds.IsSuccess && intraPlotDataSourceIds.Value.IsNotNullOrEmpty())
            {
                // One filter, limited to the new plot ids, is reused for every data source;
                // RespectThreshold is off and main plots are visible.
                PlotFilter plotFilter = new PlotFilter();
                plotFilter.RespectThreshold = false;
                plotFilter.PlotFilterSettings.IsMainPlotVisible = 1;
                plotFilter.Ids = newPlotIds;

                plotFilter.LoadingLevel = LoadingLevel.Medium;


                foreach (Guid dataSourceId in intraPlotDataSourceIds.Value!)
                {
                    // Example: deleted plot P sat in sources S1 and S2 and was cut into N1 and N2;
                    // each source is searched for N1 and N2 and the matches are saved into it.
                    // Sources without a match are skipped, and save errors are merged while the
                    // loop goes on.
                    List<Guid> plotIds = IntraPlotDalService.FindPlots(dataSourceId, plotFilter, connect)!;
                    if (plotIds != null && plotIds.Count > 0)
                    {
                        result.Merge(IntraPlotDalService.SavePlotsInIntraPlotDatasource(dataSourceId, plotIds, connect));
                    }
                }
            }
            return result;
        }
        #endregion Delete
    }
}
