using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Syncs PV.SupplyEntry rows keyed by Id, scoping them to farm groups through a join on
    /// PV.Farm.
    /// </summary>
    public class SyncSupplyEntryService : SyncPCServiceBase<Common.Economic.Supply.SupplyEntry, SupplyEntryCollection, SupplyEntryFilter>, ISyncSupplyEntryService
    {
        #region Properties
        /// <summary>
        /// table name
        /// </summary>
        protected override string TableName
        {
            get
            {
                return "PV.SupplyEntry";
            }
        }

        /// <summary>
        /// table key
        /// </summary>
        protected override string TableKey
        {
            get
            {
                return "Id";
            }
        }
        #endregion Properties

        #region Api

        #region IDataLoader implementation

        /// <summary>
        /// ajoute les tables de la requete générale de remplissage des CTTable dont la requete dépend des valeurs des CTPARAM
        /// </summary>
        /// <param name="syncContext">Paramètres de synchronisation</param>
        /// <returns>liste des requetes de filtrage par table lorsque la requete dépend des paramètres de synchro personnalisée</returns>
        public static Dictionary<SyncVersion, string> AddFilterCTTable(Common.Sync.SyncContext syncContext)
        {
            // Filter queries come from the farm-group filter on PV.Farm, which is why the join
            // below is needed.
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", true);
        }

        /// <summary>
        /// Obtention du la jointure de la requête SQL à laquelle ce service fournit la portion de jointure
        /// </summary>
        /// <param name="syncContext">Contexte de la synchro</param>
        /// <returns>Jointure de la requête SQL à laquelle ce service fournit la portion de jointure</returns>
        public static string AddJoinCTTable(Common.Sync.SyncContext syncContext)
        {
            // The join matches both FarmId and DomainId so entries only pair with the farm of
            // their own domain.
            return
                "   INNER JOIN PV.Farm ON (PV.Farm.FarmId = PV.SupplyEntry.FarmId AND PV.Farm.DomainId = PV.SupplyEntry.DomainId)";
        }
        #endregion IDataLoader implementation

        #region ISyncService implementation

        #region data load
        /// <summary>
        /// load entities
        /// </summary>
        /// <param name="filter">sync filter</param>
        /// <returns>business result</returns>
        protected override BusinessResult<SupplyEntryCollection> LoadEntities(SupplyEntryFilter filter)
        {
            BusinessResult<SupplyEntryCollection> businessResult = new BusinessResult<SupplyEntryCollection>();
            // Sync always loads entries at full info level, whatever level the caller set on the
            // filter.
            filter.SupplyEntryInfoLevel = Common.Economic.Supply.SupplyEntryInfoLevel.All;
            SupplyEntryDalService.LoadSync(filter, businessResult);
            return businessResult;
        }

        /// <summary>
        /// add entities
        /// </summary>
        /// <param name="addedEntities">added entities</param>
        /// <param name="filter">sync filter</param>
        /// <returns>business result</returns>
        protected override BusinessResult AddEntities(SupplyEntryCollection addedEntities, SupplyEntryFilter filter)
        {
            BusinessResult businessResult = new BusinessResult();
            SupplyEntryDalService.Add(addedEntities, businessResult, null);
            return businessResult;
        }

        /// <summary>
        /// update entities
        /// </summary>
        /// <param name="updatedEntities">updated entities</param>
        /// <param name="filter">sync filter</param>
        /// <returns>business result</returns>
        protected override BusinessResult UpdateEntities(SupplyEntryCollection updatedEntities, SupplyEntryFilter filter)
        {
            BusinessResult businessResult = new BusinessResult();
            // Updates write only the info levels listed in the sync filter.
            SupplyEntryDalUpdater.Update(updatedEntities, ((Common.BusinessFilter.FilterBase)filter).SyncFilter.SupplyEntryInfoLevels, businessResult, null);
            return businessResult;
        }

        /// <summary>
        /// delete entities
        /// </summary>
        /// <param name="deletedEntityIds">deleted entity ids</param>
        /// <param name="filter">sync filter</param>
        /// <returns>business result</returns>
        protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, SupplyEntryFilter filter)
        {
            BusinessResult businessResult = new BusinessResult();
            SupplyEntryDalService.Delete(deletedEntityIds, businessResult, null);
            return businessResult;
        }
        #endregion data load

        #region check data

        /// <summary>
        /// check deleted farms
        /// </summary>
        /// <param name="entities">sync entities</param>
        /// <returns>business result</returns>
        protected override BusinessResult<List<Guid>> CheckDeletedFarms(SupplyEntryCollection entities)
        {
            return new SyncSupplyEntryRuleService().CheckDeletedFarms(entities);
        }

        /// <summary>
        /// check linked data
        /// </summary>
        /// <param name="entities">sync entities</param>
        /// <returns>business result</returns>
        protected override BusinessResult<List<Guid>> CheckLinkedData(SupplyEntryCollection entities)
        {
            // The value starts as an empty list so callers get no ids rather than null when
            // nothing is violated.
            BusinessResult<List<Guid>> businessResult = new BusinessResult<List<Guid>> { Value = new List<Guid>() };
            var rule = new Common.CommonRule();
            BusinessResult res = new SyncSupplyEntryRuleService().CheckLinkedData(entities);
            if (res.HasViolations())
            {
                businessResult.Merge(res);
                // Only DescriptionDataDeleted violations yield ids; these are the kind every
                // linked-data check raises.
                businessResult.Value.AddRange(rule.GetViolatedEntityIds(res, "Id", Data.BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted));
            }
            return businessResult;
        }
        #endregion check data
        #endregion ISyncService implementation
        #endregion Api
    }
}
