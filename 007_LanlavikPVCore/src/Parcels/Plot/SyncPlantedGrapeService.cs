/*
 * Synchronises PlantedGrape rows of table PV.PlantedGrape, keyed by Id, by supplying the load,
 * add, update and delete steps that the SyncPCServiceBase base class calls. Each write step opens
 * its own DataAccessSession, gives its connection to a PlantedGrapeDalService, and shares one
 * BusinessResult so that DAL errors decide whether the session is completed. The static filter
 * helpers limit change-tracking queries to farm groups by joining each grape to its plot and then
 * to the plot's farm. Linked-data checks and missing-row logging are delegated to
 * SyncPlantedGrapeRuleService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public class SyncPlantedGrapeService : SyncPCServiceBase<PlantedGrape, List<PlantedGrape>, PlantedGrapeFilter>, ISyncPlantedGrapeService
    {
        #region LOAD

        protected override string TableName => "PV.PlantedGrape";

        protected override string TableKey => "Id";

        /// <summary>
        /// Reads without a DataAccessSession; the DAL service records any errors in br, which is
        /// returned alongside the loaded list.
        /// </summary>
        protected override BusinessResult<List<PlantedGrape>> LoadEntities(PlantedGrapeFilter filter)
        {
            var br = new BusinessResult<List<PlantedGrape>>();
            var dalService = new PlantedGrapeDalService { Br = br };
            br.Value = dalService.Load(filter);
            return br;
        }

        #endregion LOAD

        #region SAVE
        protected override BusinessResult AddEntities(List<PlantedGrape> addedEntities, PlantedGrapeFilter filter)
        {
            var br = new BusinessResult();

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerPlantedGrape>(br))
            {
                var dalService = new PlantedGrapeDalService
                {
                    Connect = dataAccessSession.Connection as Connect,
                    Br = br
                };
                dalService.Add(addedEntities);

                // Complete is reached only when the DAL wrote no error into br, so a failed add
                // leaves the session uncompleted when it is disposed.
                if (br.IsSuccess)
                    dataAccessSession.Complete();
            }

            return br;
        }

        protected override BusinessResult UpdateEntities(List<PlantedGrape> updatedEntities, PlantedGrapeFilter filter)
        {
            var br = new BusinessResult();

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerPlantedGrape>(br))
            {
                var dalService = new PlantedGrapeDalService { Connect = dataAccessSession.Connection as Connect, Br = br };
                dalService.Update(updatedEntities);

                if (br.IsSuccess)
                    dataAccessSession.Complete();
            }

            return br;
        }

        protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, PlantedGrapeFilter filter)
        {
            var br = new BusinessResult();

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerPlantedGrape>(br))
            {
                var dalService = new PlantedGrapeDalService { Connect = dataAccessSession.Connection as Connect, Br = br };
                // The ids are wrapped in a HashSet filter, so duplicate ids collapse and the whole
                // batch is deleted in one filtered call.
                dalService.Delete(new PlantedGrapeFilter { Ids = new HashSet<Guid>(deletedEntityIds) });

                if (br.IsSuccess)
                    dataAccessSession.Complete();
            }

            return br;
        }

        /// <summary>
        /// Returns the Ids of entities whose linked data failed the rule check, together with the
        /// merged violations; with no violations the list stays empty.
        /// </summary>
        protected override BusinessResult<List<Guid>> CheckLinkedData(List<PlantedGrape> entities)
        {
            var br = new BusinessResult<List<Guid>> { Value = new List<Guid>() };
            var commonRule = new CommonRule();
            var brLinkedDataPoints = new SyncPlantedGrapeRuleService().CheckLinkedData(entities);
            if (brLinkedDataPoints.HasViolations())
            {
                br.Merge(brLinkedDataPoints);
                br.Value.AddRange(commonRule.GetViolatedEntityIds(brLinkedDataPoints, "Id", BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted));
            }
            return br;
        }
        #endregion SAVE

        #region FILTER

        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            // The queries reference PV.Farm, which is only reachable through the joins built by
            // AddJoinCTTable.
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm");
        }

        public static string AddJoinCTTable(SyncContext syncContext)
        {
            // Each join also matches DomainId, so a plot or farm from another domain with the same
            // id cannot be joined.
            return @"   INNER JOIN PV.Plot ON (PV.Plot.Id = PV.PlantedGrape.PlotId AND PV.Plot.DomainId = PV.PlantedGrape.DomainId)
                        INNER JOIN PV.Farm ON (PV.Farm.FarmId = PV.Plot.FarmId AND PV.Farm.DomainId = PV.Plot.DomainId)";
        }

        #endregion FILTER

        /// <summary>
        /// Adds one deleted-or-modified sync message per missing id; a null or empty id list
        /// returns a result with no messages.
        /// </summary>
        protected override BusinessResult LogUnexistingData(IEnumerable<PlantedGrape> entities, IEnumerable<Guid> ids)
        {
            var br = new BusinessResult();
            if (!EnumerableHelper.IsNullOrEmpty(ids))
            {
                foreach (var unexistingId in ids)
                {
                    // First throws if an id has no matching entity, so every id in ids must belong
                    // to an entity in entities.
                    var entityInError = entities.First(item => item.Id == unexistingId);
                    new SyncPlantedGrapeRuleService().AddBusinessSyncMessage(entityInError, new SyncPlantedGrapeMessageParameters { MessageId = "Core.Parcels.Plot.Message.GenericPlantedGrapeSyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DeletedModified }, null, br);
                }
            }
            return br;
        }
    }
}
