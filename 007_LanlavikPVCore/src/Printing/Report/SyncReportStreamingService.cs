/*
 * Serves the report side of a data synchronization: LoadData pages reports out for a sync context,
 * and UpdateData applies an incoming batch as an add, update or delete. Both build a ReportFilter
 * from the sync context's parameters and set SyncSqlQueryService.CurrentSyncContext before calling
 * ReportDalService. UpdateData checks the requested action against what already exists, turning
 * adds of existing ids into updates and updates of missing ids into adds. It then returns the
 * final counts with an empty stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Printing.Report;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Streaming;

namespace Lanlavik.PV.Core.Printing.Report
{
    public class SyncReportStreamingService : SyncStreamingServiceBase, ISyncReportStreamingService
    {
        public override LoadDataStreamResult LoadData(LoadDataStreamParameters parameters)
        {
            ParameterHelper.CheckNullParameter(parameters.SyncContext, "syncContext");

            var result = new LoadDataStreamResult();
            BusinessResult<ReportCollection> br;
            var streamResponse = new ReportReponseBase();

            var filterGlobalReport = new ReportFilter();
            filterGlobalReport.FilterInfoLevels = FilterInfoLevels.Node;
            filterGlobalReport.SyncFilter = parameters.SyncContext.Parameters;
            // SyncFilter is the sync context's own Parameters object, so this assignment changes
            // the context as well as the filter.
            filterGlobalReport.SyncFilter.OnlyVisibleInList = false;
            filterGlobalReport.ApplyRights = false;
            filterGlobalReport.RespectThreshold = true;
            // Rights are switched off and RespectThreshold is on, and MinId becomes the filter's
            // LastLoadedId, the paging position for this load.
            filterGlobalReport.LastLoadedId = parameters.MinId;

            SyncSqlQueryService.CurrentSyncContext = parameters.SyncContext;

            streamResponse.Br = new BusinessResult();
            br = ReportDalService.LoadReports(filterGlobalReport, ReportInfoLevel.Simple);

            streamResponse.Stream = new ReportStream(br.Value);
            streamResponse.HasData = br.Value.Count > 0;

            streamResponse.Br.Merge(br);

            result.HasData = streamResponse.HasData;
            result.Br = streamResponse.Br;

            if (result.HasData)
            {
                result.Stream = streamResponse.Stream;
            }
            else
            {
                // When nothing was loaded, an empty MemoryStream is returned instead of the
                // ReportStream.
                result.Stream = new System.IO.MemoryStream();
            }

            return result;
        }

        public override UpdateDataStreamResult UpdateData(UpdateDataStreamParameters parameters)
        {
            ParameterHelper.CheckNullParameter(parameters, "parameters");
            ParameterHelper.CheckNullParameter(parameters.SyncContext, "syncContext");

            var br = new BusinessResult();
            BusinessResult brTemp;

            var commonRuleService = new CommonRuleService();
            var result = new UpdateDataStreamResult();

            var add = new ReportCollection();
            var update = new ReportCollection();
            List<Guid> delete = new List<Guid>();
            List<Guid> unExistingIds = null;
            List<Guid> existingIds = null;

            var syncAction = parameters.SyncContext.SyncAction;
            var entities = ReportSerializer.Deserialize(parameters.Stream);
            if (entities.Any())
            {
                // LastLoadedId is the Id of the batch's last entity in deserialized order; it
                // stays unset for an empty batch.
                result.LastLoadedId = entities.Last().Id;
            }

            // Only one of add, update or delete is filled from the batch; any other SyncAction
            // leaves all three empty, so no DAL call is made.
            switch (syncAction)
            {
                case SyncAction.Add:
                    add = entities;
                    break;
                case SyncAction.Update:
                    update = entities;
                    break;
                case SyncAction.Delete:
                    delete = entities.Select(item => item.Id).ToList();
                    break;
            }

            var filterGlobalReport = new ReportFilter();
            filterGlobalReport.FilterInfoLevels = FilterInfoLevels.Node;
            filterGlobalReport.SyncFilter = parameters.SyncContext.Parameters;
            filterGlobalReport.SyncFilter.OnlyVisibleInList = false;
            SyncSqlQueryService.CurrentSyncContext = parameters.SyncContext;

            // Deletes run first; from here on, each DAL call replaces br, and later steps are
            // gated on its outcome.
            if (!br.HasViolations() && delete.Any())
            {
                br = ReportDalService.DeleteReports(new ReportIdsParametersBases()
                {
                    Ids = delete,
                }, filterGlobalReport).Br;
            }

            if (br.IsSuccess && add.Any())
            {
                brTemp = new BusinessResult();
                existingIds = commonRuleService.GetExistingIds(add.Select(item => item.Id).ToList(), "PV.Report", "Id", null, brTemp);
                br.Merge(brTemp);

                // Add ids that already exist are moved to update. Example: add {A, B} where A
                // exists gives update {A} and add {B}.
                if (brTemp.IsSuccess && existingIds != null && existingIds.Any())
                {
                    update.AddRange(add.Where(item => existingIds.Contains(item.Id)));
                    add.RemoveAll(item => existingIds.Contains(item.Id));
                }
            }

            if (br.IsSuccess && update.Any())
            {
                brTemp = new BusinessResult();
                unExistingIds = commonRuleService.GetUnexistingIds(update.Select(g => g.Id).ToList(), "PV.Report", "Id", null, brTemp);
                br.Merge(brTemp);

                // The reverse move: update ids with no stored row go to add, so update {C, D} with
                // D missing becomes update {C} and add {D}.
                if (brTemp.IsSuccess && unExistingIds != null && unExistingIds.Any())
                {
                    add.AddRange(update.Where(item => unExistingIds.Contains(item.Id)));
                    update.RemoveAll(item => unExistingIds.Contains(item.Id));
                }
            }

            // Updates are written before adds; an update that reports violations stops the add
            // step.
            if (!br.HasViolations() && update.Any())
            {
                br = ReportDalService.UpdateReports(update, filterGlobalReport).Br;
            }

            if (!br.HasViolations() && add.Any())
            {
                br = ReportDalService.AddReports(add, filterGlobalReport).Br;
            }

            result.Stream = new System.IO.MemoryStream();
            result.Br = new BusinessResult();
            result.Br.Merge(br);

            // The add and update counts reflect the lists after reclassification, while the delete
            // count is the number of ids sent.
            result.AddedEntitiesCount = add.Count;
            result.DeletedEntitiesCount = delete.Count;
            result.UpdatedEntitiesCount = update.Count;

            return result;
        }
    }
}
