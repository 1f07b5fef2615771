/*
 * Connects the sync framework to ConfigMapService for config maps. LoadData reads every config map
 * that matches the sync parameters and returns them as added entities, leaving the updated and
 * deleted outputs empty. UpdateData writes each incoming added map's categories back through
 * UpdateConfigMap. Both methods set the static SyncSqlQueryService.CurrentSyncContext before
 * calling ConfigMapService, and both merge every service result into the BusinessResult they hand
 * back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Copy;

using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.ServiceModel;

using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Map.Config
{
	[Lanlavik.ServiceModel.ContractFactory(typeof(SyncConfigMapService))]
	public class SyncConfigMapService : SyncServiceBase, ISyncConfigMapService
	{
        public override SyncContext LoadData(SyncContext syncContext, out System.Collections.IEnumerable addedEntities, out System.Collections.IEnumerable updatedEntities, out System.Collections.IEnumerable deletedEntityIds, out Lanlavik.Data.BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(syncContext, "syncContext");
			addedEntities = new MapCollection();
			updatedEntities = new MapCollection();
			deletedEntityIds = new List<Guid>();
			businessResult = new BusinessResult();
			ConfigMapService configMapService = new ConfigMapService();
			ConfigMapFilter configMapFilter = new ConfigMapFilter()
			{
				FilterInfoLevels = FilterInfoLevels.StructureCreationDate,
				SyncFilter = syncContext.Parameters
			};
			// The context is set on a static property before LoadAllConfigMap runs and is not
			// cleared afterwards, so it stays pointed at this context until another call replaces
			// it.
			PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext = syncContext;
			BusinessResult loadAllConfigMapResult;
			// This replaces the empty MapCollection assigned above; failures from the load are
			// merged into businessResult instead of being thrown.
			addedEntities = configMapService.LoadAllConfigMap(false, configMapFilter, out loadAllConfigMapResult);
            businessResult.Merge(loadAllConfigMapResult);
			// All three last-entity markers are reset to null on every load, whatever was loaded.
			syncContext.LastAddedEntityId = null;
			syncContext.LastUpdatedEntityId = null;
            syncContext.LastDeletedEntityId = null;
            return syncContext;
		}

		public override UpdateDataResult UpdateData(SyncContext syncContext, System.Collections.IEnumerable addedEntities, 
            System.Collections.IEnumerable updatedEntities, System.Collections.IEnumerable deletedEntityIds,
			Dictionary<object, object> switchedEntityIds, out Lanlavik.Data.BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(syncContext, "syncContext");
			ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
			ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
			ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");
			businessResult = new BusinessResult();
            BusinessResult updateConfigMapResult;
			// Only addedEntities is applied; updatedEntities and deletedEntityIds are null-checked
			// but never read. Each element must be a Map, otherwise Cast throws
			// InvalidCastException when ToList enumerates it.
			MapCollection updatedEntitiesTemp = new MapCollection(System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<Lanlavik.PV.Common.Map.Map>(addedEntities)));
			UpdateDataResult updateDataResult = new UpdateDataResult();
			ConfigMapService configMapService = new ConfigMapService();
			// The filter's IdsToLoad is an empty list, and this one filter is reused by every
			// UpdateConfigMap call in the loop below.
			ConfigMapFilter configMapFilter = new ConfigMapFilter()
			{
				FilterInfoLevels = FilterInfoLevels.StructureCreationDate,
				SyncFilter = new SyncFilter()
				{
					IdsToLoad = new List<Guid>()
				}
			};
			PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext = syncContext;
            if (updatedEntitiesTemp.Any())
            {
                foreach (var item in updatedEntitiesTemp)
                {
                    // Only Id and MapCategories are passed for each map; a failed update is merged
                    // into businessResult and the loop moves on to the next map.
                    configMapService.UpdateConfigMap(configMapFilter, item.Id, item.MapCategories,
                        out updateConfigMapResult);
                    businessResult.Merge(updateConfigMapResult);
                }
            }
            // A fresh UpdateDataResult is returned with nothing set on it, so outcomes reach the
            // caller only through businessResult.
            return updateDataResult;
		}
	}
}
