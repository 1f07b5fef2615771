/*
 * Synchronises SNA records of the PV.Sna table, keyed by Id: it loads them by filter, writes
 * added, updated and deleted ones, and runs checks on incoming entities. Each write opens its own
 * DataAccessSession with SqlDataExceptionHandlerSna, hands that session's connection and its
 * result to a new SnaDalService, and calls Complete only when the result holds no errors. The
 * checks use SyncSnaRuleService to report SNAs whose farm or harvest year no longer exists, and
 * SnaUnicityChecker to match SNAs against existing ones. Two static helpers build the farm join
 * and the farm-group filter queries for change tracking.
 */
using System;
using System.Collections.Generic;
namespace Lanlavik.PV.Core.Map.SNA
{
	using Lanlavik.Data;
	using Lanlavik.Data.SqlClient;
	using Lanlavik.PV.Sync;
	using Lanlavik.Progiciel.Data;
	using Lanlavik.PV.Engine;
	using Lanlavik.PV.Common;
	using Lanlavik.PV.Common.Sync;
	using Lanlavik.PV.Common.Map.SNA;
	using Lanlavik.PV.Common.Map;
    using Lanlavik.PV.Common.Rules;
	using Lanlavik.PV.Common.Entities;
	using Lanlavik.PV.Common.DalTools;

    /// <summary>
    /// Implémentation des services pour la classe synchronisation SNA.
    /// </summary>
    public class SyncSnaService : SyncPCServiceBase<Sna, List<Sna>, SnaFilter>, ISyncSnaService
    {
        /// <inheritdoc />
        protected override string TableName
        {
            get { return "PV.Sna"; }
        }

        /// <inheritdoc />
        protected override string TableKey
        {
            get { return "Id"; }
        }

        /// <inheritdoc />
        protected override BusinessResult<List<Sna>> LoadEntities(SnaFilter filter)
        {
            // The DAL fills the list it is given, so Value is created before Load is called;
            // errors from Load reach result through Br.
            var result = new BusinessResult<List<Sna>>();

            SnaDalService snaDalService = new SnaDalService();
            snaDalService.Br = result;
            result.Value = new List<Sna>();
            snaDalService.Load(filter, result.Value);

            return result;
        }

        /// <inheritdoc />
        protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, SnaFilter filter)
        {
            BusinessResult br = new BusinessResult();

            // During the delete, the SNA handler turns a FK_Sna_Farm_FarmId violation into a
            // business error in br.
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerSna>(br))
            {
            SnaDalService snaDalService = new SnaDalService {Connect = dataAccessSession.Connection as Connect, Br = br};

            snaDalService.Delete(deletedEntityIds);

            // Complete is called only when br has no errors; the update and add below follow the
            // same pattern.
            if (br.IsSuccess)
            {
                dataAccessSession.Complete();
            }
            }

            return br;
        }

        /// <inheritdoc />
        protected override BusinessResult UpdateEntities(List<Sna> updatedEntities, SnaFilter filter)
        {
            BusinessResult br = new BusinessResult();

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerSna>(br))
            {
            SnaDalService snaDalService = new SnaDalService {Connect = dataAccessSession.Connection as Connect, Br = br};

            snaDalService.Update(updatedEntities);

            if (br.IsSuccess)
            {
                dataAccessSession.Complete();
            }
            }

            return br;
        }

        /// <inheritdoc />
        protected override BusinessResult AddEntities(List<Sna> addedEntities, SnaFilter filter)
        {
            BusinessResult br = new BusinessResult();

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerSna>(br))
            {
            // The DAL here writes into br. So br.IsSuccess
            // below reflects the DAL's errors.
            SnaDalService snaDalService = new SnaDalService { Connect = dataAccessSession.Connection as Connect, Br = br };

            snaDalService.Add(addedEntities);

            if (br.IsSuccess)
            {
                dataAccessSession.Complete();
            }
            }

            return br;
        }

        /// <inheritdoc />
        protected override BusinessResult<List<Guid>> CheckDeletedFarms(List<Sna> entities)
        {
            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>();
            // With no entities, the result is returned with Value left null rather than an empty
            // list.
            if (entities.Count == 0) { return result; }

            var rule = new SyncSnaRuleService();
            // Each SNA's FarmId is checked against the FarmId column of PV.Farm; each miss is
            // recorded in result with the FarmDeleted kind and a message that names the SNA
            // Number.
            rule.CheckExistingData(entities, item => item.FarmId, new SyncSnaMessageParameters { MessageId = "Core.Map.SNA.Sna.DeletedFarmSyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.FarmDeleted }, "PV.Farm", "FarmId", result);
            // The Ids of the SNAs hit by FarmDeleted violations are read back from result using
            // the Id key.
            result.Value = (new CommonRule()).GetViolatedEntityIds(result, "Id", BusinessErrorKindsPV.Sync.CommonRef.FarmDeleted);

            return result;
        }

        /// <inheritdoc />
        protected override BusinessResult<List<Guid>> CheckLinkedData(List<Sna> entities)
        {
            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>();
            if (entities.Count == 0) { return result; }

            var rule = new SyncSnaRuleService();
            // Runs the same check on HarvestYearId against PV.HarvestYear.Id, flagging misses as
            // DescriptionDataDeleted.
            rule.CheckExistingData(entities, item => item.HarvestYearId, new SyncSnaMessageParameters { MessageId = "Core.Map.SNA.Sna.DeletedHarvestYearSyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.HarvestYear", "Id", result);
            result.Value = (new CommonRule()).GetViolatedEntityIds(result, "Id", BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted);

            return result;
        }

        /// <inheritdoc />
        protected override BusinessResult<Dictionary<Guid, Guid>> CheckSwitchableEntities(List<Sna> entities)
        {
            BusinessResult<Dictionary<Guid, Guid>> result = new BusinessResult<Dictionary<Guid, Guid>>();
            // Value is set before the loop, so an empty input returns an empty dictionary.
            result.Value = new Dictionary<Guid, Guid>();

            // A single checker serves every entity and is disposed after the loop.
            using (var checker = new SnaUnicityChecker())
            {
                foreach (Sna entity in entities)
                {
                    Guid existingSnaId = checker.Execute(entity);

                    // Guid.Empty means no matching SNA exists; otherwise the incoming Id maps to
                    // the existing SNA's Id. Two entities with the same Id make Dictionary.Add
                    // throw.
                    if (existingSnaId != Guid.Empty)
                    {
                        result.Value.Add(entity.Id, existingSnaId);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Construit la requête de liaison SQL des CT des SNA avec d'autres CT
        /// </summary>
        /// <param name="syncContext">SyncContext</param>
        /// <returns>La requête de liaison</returns>
        public static string AddJoinCTTable(SyncContext syncContext)
        {
            // SyncHelper.GetFarmJoin builds the join from the PV.Sna table name alone.
            return SyncHelper.GetFarmJoin("PV.Sna");
        }

        /// <summary>
        /// Construit la requête de filtrage des CT des SNA
        /// </summary>
        /// <param name="syncContext">SyncContext</param>
        /// <returns>La requête de filtrage</returns>
        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            // Returns filter queries keyed by SyncVersion, built by SyncHelper from the context
            // and PV.Farm.
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", false);
        }
    }
}
