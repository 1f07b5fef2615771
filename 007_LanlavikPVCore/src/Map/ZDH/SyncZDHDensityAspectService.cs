using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.ZDH;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Map.ZDH
{
    /// <summary>
    /// SyncZDHDensityAspectService asking PC the ZDHDensityAspect
    /// </summary>
    public class SyncZDHDensityAspectService : SyncPCServiceBase<ZDHDensityAspect, ZDHDensityAspectCollection, int, SyncFilter, FilterBase>, ISyncZDHDensityAspectService
    {
        /// <summary>
        /// The name of the synchronised table.
        /// </summary>
        protected override string TableName
        {
            get
            {
                // Table and key names go to the sync base as raw strings, so they must match the
                // database schema exactly.
                return "PV.ZDHDensity_Aspect";
            }
        }

        /// <summary>
        /// The name of the primary key column of the synchronised table.
        /// </summary>
        protected override string TableKey
        {
            get
            {
                return "ZDHDensityId";
            }
        }

        /// <summary>
        /// Overridden methods used to retrieve entity corresponding to the filter.
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        protected override BusinessResult<ZDHDensityAspectCollection> LoadEntities(FilterBase filter)
        {
            return ZDHDensityAspectDalService.LoadZDHDensityAspects(filter);
        }

        /// <summary>
        /// The filter is passed through so the DAL can scope the insert.
        /// </summary>
        protected override BusinessResult AddEntities(ZDHDensityAspectCollection addedEntities, FilterBase filter)
        {
            return ZDHDensityAspectDalService.AddZDHDensityAspects(addedEntities, filter);
        }

        protected override BusinessResult UpdateEntities(ZDHDensityAspectCollection updatedEntities, FilterBase filter)
        {
            return ZDHDensityAspectDalService.UpdateZDHDensityAspects(updatedEntities, filter);
        }

        /// <summary>
        /// Deletions from the remote side are ignored for this table: nothing is deleted and an
        /// empty result counts as success.
        /// </summary>
        protected override BusinessResult DeleteEntities(List<int> deletedEntityIds, FilterBase filter)
        {
            return new BusinessResult();
        }
    }
}
