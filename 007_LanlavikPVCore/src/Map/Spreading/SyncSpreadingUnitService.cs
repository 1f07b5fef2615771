/*
 * Implements the add, delete, load and update hooks of the generic sync base for spreading units,
 * each by creating a new SpreadingUnitDalService and handing it the work. The three write hooks
 * follow one pattern. A data access session built around the business result supplies the
 * connection, and the DAL reports into that same result. The session is completed only if the
 * result is still successful. Loading runs without a session and fills a fresh collection. None of
 * these hooks reads the filter argument.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.Progiciel.Data;
using System;

namespace Lanlavik.PV.Core.Map.Spreading
{
	/// <summary>
	/// SyncSpreadingUnitService
    /// </summary>
    public partial class SyncSpreadingUnitService : SyncPCServiceBase<SpreadingUnit, SpreadingUnitCollection, SpreadingUnitFilter>, ISyncSpreadingUnitService
    {
        #region Methods
        /// <summary>
        /// Adds entities
        /// </summary>
        /// <param name="addedEntities">Added entities</param>
        /// <param name="filter">Entity filter</param>
        /// <returns>Business result</returns>
        protected override BusinessResult AddEntities(SpreadingUnitCollection addedEntities, SpreadingUnitFilter filter)
        {
            var br = new BusinessResult();
            // The session is given br, the same result the DAL writes into below and that the
            // method returns.
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var spreadingUnitDalService = new SpreadingUnitDalService();
                // The DAL works on the session's connection; the "as" cast yields null if that
                // connection is not a Connect.
                spreadingUnitDalService.Connect = dataAccessSession.Connection as Connect;
                spreadingUnitDalService.Br = br;
                spreadingUnitDalService.Add(addedEntities);
                
                // Complete is skipped when Add left br unsuccessful, so the session is disposed
                // without being completed.
                if (br.IsSuccess)
                    dataAccessSession.Complete();
            }
                
            return br;
        }

        /// <summary>
        /// Deletes entities
        /// </summary>
        /// <param name="deletedEntityIds">Ids of deleted entities</param>
        /// <param name="filter">Entity filter</param>
        /// <returns>Business result</returns>
        protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, SpreadingUnitFilter filter)
        {
            var br = new BusinessResult();
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var spreadingUnitDalService = new SpreadingUnitDalService();
                spreadingUnitDalService.Connect = dataAccessSession.Connection as Connect;
                spreadingUnitDalService.Br = br;
                spreadingUnitDalService.Delete(deletedEntityIds);

                // Same rule as in AddEntities: the session is completed only after a delete that
                // kept br successful.
                if (br.IsSuccess)
                    dataAccessSession.Complete();
            }
                
            return br;
        }

        /// <summary>
        /// Loads entities
        /// </summary>
        /// <param name="filter">Entity filter</param>
        /// <returns>Business result and value</returns>
        protected override BusinessResult<SpreadingUnitCollection> LoadEntities(SpreadingUnitFilter filter)
        {
            var br = new BusinessResult<SpreadingUnitCollection>();
            // Unlike the write hooks, no session or Connect is set here; the DAL only gets the
            // result to report into.
            var spreadingUnitDalService = new SpreadingUnitDalService();
            spreadingUnitDalService.Br = br;
            // The collection is created before SyncLoad because the DAL fills the one it is
            // passed, so br.Value is never null on return.
            br.Value = new SpreadingUnitCollection();

            spreadingUnitDalService.SyncLoad(filter, br.Value);
            return br;
        }

        /// <summary>
        /// Updates entities
        /// </summary>
        /// <param name="updatedEntities">Updated entities</param>
        /// <param name="filter">Entity filter</param>
        /// <returns>Business result</returns>
        protected override BusinessResult UpdateEntities(SpreadingUnitCollection updatedEntities, SpreadingUnitFilter filter)
        {
            var br = new BusinessResult();
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var spreadingUnitDalService = new SpreadingUnitDalService();
                spreadingUnitDalService.Connect = dataAccessSession.Connection as Connect;
                spreadingUnitDalService.Br = br;
                spreadingUnitDalService.Update(updatedEntities);
                
                // Completed only when Update left br successful.
                if (br.IsSuccess)
                    dataAccessSession.Complete();
            }
                
            return br;
        }
        #endregion
    }
}
