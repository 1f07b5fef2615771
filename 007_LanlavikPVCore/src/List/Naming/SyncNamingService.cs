/*
 * Adapts the naming data services to SyncPCServiceBase for table PV.Naming keyed by Id. Load, add
 * and update go through NamingDalService; add and update are each wrapped in their own session,
 * whose result is returned to the base class. Delete goes through InputNamingService.Delete
 * instead of deleting rows directly.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Naming;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Common.Linq;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.List.Naming
{
    public class SyncNamingService : SyncPCServiceBase<Common.List.Naming.Naming, List<Common.List.Naming.Naming>, NamingFilter>, ISyncNamingService
    {
        protected override string TableName => "PV.Naming";
        protected override string TableKey => "Id";

        protected override BusinessResult<List<Common.List.Naming.Naming>> LoadEntities(NamingFilter filter)
        {
            BusinessResult<List<Common.List.Naming.Naming>> br = new BusinessResult<List<Common.List.Naming.Naming>>();

            // No session is opened here. Errors from NamingDalService.Load are recorded in the br
            // that is returned.
            NamingDalService namingDalService = new NamingDalService();
            namingDalService.Br = br;
            br.Value = namingDalService.Load(filter);

            return br;
        }

        protected override BusinessResult AddEntities(List<Common.List.Naming.Naming> addedEntities, NamingFilter filter)
        {
            BusinessResult br = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<Common.List.Naming.Naming>> session = new DataAccessSession<SqlDataExceptionHandler<Common.List.Naming.Naming>>(br))
            {
                NamingDalService localNamingDalService = new NamingDalService();
                localNamingDalService.Connect = session.Connection as Connect;
                // Add reports into br here, so its errors reach the caller and
                // stop the commit below.
                localNamingDalService.Br = br;
                localNamingDalService.Add(addedEntities);

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        protected override BusinessResult UpdateEntities(List<Common.List.Naming.Naming> updatedEntities, NamingFilter filter)
        {
            BusinessResult br = new BusinessResult();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<Common.List.Naming.Naming>>(br))
            {
                NamingDalService localNamingDalService = new NamingDalService();
                localNamingDalService.Connect = session.Connection as Connect;
                // As on the add path, update errors land in br and prevent Complete, so a failed
                // update rolls back the whole batch.
                localNamingDalService.Br = br;
                localNamingDalService.Update(updatedEntities);

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, NamingFilter filter)
        {
            InputNamingService inputNamingService = new InputNamingService();
            // Reuses the input delete path. Namings still referenced by a PlantedGrape row are
            // hidden rather than removed, and an Alert violation for each of them is merged into
            // the returned result.
            BusinessResult br = inputNamingService.Delete(deletedEntityIds);
            return br;
        }
    }
}
