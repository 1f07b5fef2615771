/*
 * Serves company records to a sync process in both directions. LoadData reads the companies that
 * match the sync context's filter and returns them as a stream. UpdateData deserializes a stream
 * of companies and applies a create, update or delete according to the context's sync action. Both
 * methods set SyncSqlQueryService.CurrentSyncContext before they call CompanyDalService, so that
 * shared value holds the context of the latest call. UpdateData moves records between its add and
 * update sets by checking which ids already exist in PV.Company, then returns the counts and the
 * final business result with an empty stream.
 */
using Lanlavik.Data;
using Lanlavik.IO;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.Company;
using Lanlavik.PV.Sync;
using Lanlavik.ServiceModel.Streaming;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lanlavik.PV.Core.Third.Company
{
    public class SyncCompanyStreamingService : SyncStreamingServiceBase, ISyncCompanyStreamingService
    {
        /// <summary>
        /// Builds a light filter from the sync context's parameters, with rights checks off, and
        /// loads the matching companies into a CompanyStream; when nothing matches, an empty
        /// MemoryStream is returned instead, so the caller still gets a non-null stream.
        /// </summary>
        public override LoadDataStreamResult LoadData(LoadDataStreamParameters parameters)
        {
            ParameterHelper.CheckNullParameter(parameters.SyncContext, "syncContext");
            BusinessResult<CompanyCollection> companies = new BusinessResult<CompanyCollection>();
            Lanlavik.PV.Common.Third.Company.CompanyFilter filter = new Lanlavik.PV.Common.Third.Company.CompanyFilter();
            filter.FilterInfoLevels = Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.Light;
            filter.SyncFilter = parameters.SyncContext.Parameters;
            filter.LoadingLevel = LoadingLevel.MiddleWithManaged;
            filter.CompanyInfoLevel = CompanyInfoLevels.Mwc;
            // Turning OnlyVisibleInList off lets companies hidden from lists take part in the
            // sync.
            filter.SyncFilter.OnlyVisibleInList = false;
            filter.ApplyRights = false;

            // The result is built in loadDataStreamResult and handed to result only at the end;
            // loadDataStreamResult is then cleared, so the finally block disposes it only when an
            // exception stopped the hand-off.
            LoadDataStreamResult loadDataStreamResult = default;
            LoadDataStreamResult? result = null;

            try
            {
                loadDataStreamResult = new LoadDataStreamResult();

                StreamResponse streamResponse = new StreamResponse();
                {
                    SyncSqlQueryService.CurrentSyncContext = parameters.SyncContext;
                    streamResponse.Br = new BusinessResult();
                    // An empty id list is passed, and the companies result collects any messages
                    // from loading.
                    companies.Value = CompanyDalService.LoadCompanies(filter, new List<Guid>(), companies);
                    streamResponse.Stream = new CompanyStream(companies.Value);
                    // Merges the load's messages into the response result, which the caller
                    // receives as Br.
                    streamResponse.Br.Merge(companies);

                    loadDataStreamResult.HasData = companies.Value.Count > 0;
                    loadDataStreamResult.Br = streamResponse.Br;

                    if (loadDataStreamResult.HasData == true)
                    {
                        loadDataStreamResult.Stream = streamResponse.Stream;
                    }
                    else
                    {
                        streamResponse.Dispose();
                        loadDataStreamResult.Stream = new MemoryStream();
                    }
                }

                result = loadDataStreamResult;
                loadDataStreamResult = default;
            }
            finally
            {
                loadDataStreamResult?.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Applies a batch of companies from the incoming stream, then returns a result with an
        /// empty stream, the business result and the added, updated and deleted counts.
        /// </summary>
        public override UpdateDataStreamResult UpdateData(UpdateDataStreamParameters parameters)
        {
            ParameterHelper.CheckNullParameter(parameters, "parameters");
            ParameterHelper.CheckNullParameter(parameters.SyncContext, "syncContext");

            BusinessResult br = new BusinessResult();
            BusinessResult brLocal;
            CommonRuleService commonRuleService = new CommonRuleService();
            UpdateDataStreamResult updateDataStreamResult = null;
            UpdateDataStreamResult data = default;

            CompanyCollection companiesToAdd = new CompanyCollection();
            CompanyCollection companiesToUpdate = new CompanyCollection();
            List<Guid> companiesToDelete = new List<Guid>();
            List<Guid> unExistingIds = null;
            List<Guid> existingIds = null;
            SyncAction syncAction = parameters.SyncContext.SyncAction;
            // All sync actions read the same deserialized list; any other action leaves all three
            // sets empty, so nothing is written and every count is zero.
            CompanyCollection companiesToTreat = CompanySerializer.Deserialize(parameters.Stream);

            switch (syncAction)
            {
                case SyncAction.Create:
                    {
                        companiesToAdd = companiesToTreat;
                        break;
                    }
                case SyncAction.Update:
                    {
                        companiesToUpdate = companiesToTreat;
                        break;
                    }
                case SyncAction.Delete:
                    {
                        companiesToDelete = companiesToTreat.Select(item => item.Id).ToList();
                        break;
                    }
            }

            Lanlavik.PV.Common.Third.Company.CompanyFilter filter = new Lanlavik.PV.Common.Third.Company.CompanyFilter()
            {
                FilterInfoLevels = Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.Light,
                SyncFilter = parameters.SyncContext.Parameters,
                CompanyKind = Lanlavik.PV.Common.CompanyKind.None,
                LoadingLevel = LoadingLevel.MiddleWithManaged,
                CompanyInfoLevel = CompanyInfoLevels.Mwc
            };
            filter.SyncFilter.OnlyVisibleInList = false;

            SyncSqlQueryService.CurrentSyncContext = parameters.SyncContext;

            // br is still new here, so only whether there are ids to delete decides this step.
            if (br.HasViolations() == false && companiesToDelete.Any())
            {
                DocumentIdsParameters documentIdsParameters = new DocumentIdsParameters();
                documentIdsParameters.Ids = companiesToDelete;

                using (StreamResponse deleteResponse = new CompanyDalService().DeleteCompanies(filter, documentIdsParameters, new BusinessResult()))
                {
                    // The delete response's result replaces br rather than merging into it; later
                    // steps check it through IsSuccess or HasViolations.
                    br = deleteResponse.Br;
                }
            }

            // A create for ids that already exist becomes an update: for create ids A and B where
            // B is already in PV.Company, A stays to add and B moves to update.
            if (br.IsSuccess == true && companiesToAdd.Any() == true)
            {

                brLocal = new BusinessResult();
                existingIds = commonRuleService.GetExistingIds(companiesToAdd.Select(item => item.Id).ToList(), "PV.Company",
                    "CompanyId", null, brLocal);

                br.Merge(brLocal);

                if (brLocal.IsSuccess == true && existingIds != null && existingIds.Any() == true)
                {
                    companiesToUpdate.AddRange(companiesToAdd.Where(item => existingIds.Contains(item.Id)));
                    companiesToAdd.RemoveAll(item => existingIds.Contains(item.Id));
                }
            }

            // The reverse check: an update for an id missing from PV.Company moves to add. Records
            // moved here by the create check exist, so they stay in update.
            if (br.IsSuccess == true && companiesToUpdate.Any())
            {
                brLocal = new BusinessResult();
                unExistingIds = commonRuleService.GetUnexistingIds(companiesToUpdate.Select(g => g.Id).ToList(), "PV.Company",
                    "CompanyId", null, brLocal);

                br.Merge(brLocal);

                if (brLocal.IsSuccess == true && unExistingIds != null && unExistingIds.Any() == true)
                {
                    companiesToAdd.AddRange(companiesToUpdate.Where(item => unExistingIds.Contains(item.Id)));
                    companiesToUpdate.RemoveAll(item => unExistingIds.Contains(item.Id));
                }
            }

            if (br.HasViolations() == false && companiesToUpdate.Any() == true)
            {
                using (StreamResponse updateResponse = new CompanyDalService().UpdateCompanies(filter, companiesToUpdate, new BusinessResult()))
                {
                    // Like the delete step, the update response's result overwrites br, so a
                    // violation there skips the add below.
                    br = updateResponse.Br;
                }
            }

            if (br.HasViolations() == false && companiesToAdd.Any() == true)
            {
                using (StreamResponse br2 = CompanyDalService.AddCompanies(filter, companiesToAdd, new BusinessResult()))
                {
                    br = br2.Br;
                }
            }

            // Same hand-off as in LoadData: data takes ownership, and the finally block disposes
            // updateDataStreamResult only if building it failed part way.
            try
            {
                updateDataStreamResult = new UpdateDataStreamResult();
                updateDataStreamResult.Stream = new MemoryStream();

                updateDataStreamResult.Br = new BusinessResult();
                updateDataStreamResult.Br.Merge(br);

                // The counts come from the sets after rerouting, not from anything the data layer
                // reported, and they are filled in even when br holds violations.
                updateDataStreamResult.AddedEntitiesCount = companiesToAdd.Count;
                updateDataStreamResult.DeletedEntitiesCount = companiesToDelete.Count;
                updateDataStreamResult.UpdatedEntitiesCount = companiesToUpdate.Count;

                data = updateDataStreamResult;
                updateDataStreamResult = null;
            }
            finally
            {
                updateDataStreamResult?.Dispose();
            }

            return data;
        }
    }
}
