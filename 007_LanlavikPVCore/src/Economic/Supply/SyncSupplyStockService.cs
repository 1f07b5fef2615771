using System;
using System.Collections;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Sends supply stock to mobile devices only; receiving stock is not supported.
    /// </summary>
    public class SyncSupplyStockService : SyncServiceBase, ISyncSupplyStockService
	{
		#region ISyncService Members

		/// <summary>
		/// charge les données modifiées ou supprimées au fil des services suivant la colonnes version de table principale
		/// Chaque service doit fournir les entités à ajouter ou à modifier pour la polymorphe ainsi que les identifiants des entités à supprimer
		/// </summary>
		/// <param name="syncContext">paramètres de synchronisation</param>
		/// <param name="addedEntities">entités à ajouter</param>
		/// <param name="updatedEntities">entités à modifier</param>
		/// <param name="deletedEntityIds">identifiants des entités à supprimer</param>
		/// <param name="businessResult">résultat métier</param>
		/// <returns>paramètres de synchronisation</returns>
		public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(syncContext, "syncContext");

			StockPriceSupplyFilter stockPriceSupplyFilter = new StockPriceSupplyFilter();
			stockPriceSupplyFilter.FilterInfoLevels = FilterInfoLevels.HarvestYear;
			stockPriceSupplyFilter.SyncFilter = syncContext.Parameters;
			stockPriceSupplyFilter.UnitConversionMode = UnitConversionMode.FromUserToRef;

			addedEntities = new List<Common.Economic.Supply.SupplyStock>();
			updatedEntities = new List<Common.Economic.Supply.SupplyStock>();
			deletedEntityIds = new List<SupplyStock>();
            businessResult = new BusinessResult();

			// A null last added id means the previous batch was empty, so the load is finished;
			// the other cursors are cleared and nothing is returned.
			if (syncContext.LastAddedEntityId == null)
			{
				syncContext.LastUpdatedEntityId = null;
				syncContext.LastDeletedEntityId = null;
				return syncContext;
			}
			// Mode MBL
            if (syncContext.Parameters is Common.Mobility.DeviceSyncFilter)
            {
                // The DAL reads and writes its resume point through this shared static context, so
                // it must be set before the load.
                Common.Sync.SyncSqlQueryService.CurrentSyncContext = syncContext;
                Common.Sync.SyncSqlQueryService.CurrentSyncContext.SyncAction = Common.Sync.SyncAction.Load;
                BusinessResult<List<Common.Economic.Supply.SupplyStock>> resultEntities = new BusinessResult<List<Common.Economic.Supply.SupplyStock>>();
                resultEntities.Value = SupplyStockDalService.Load(resultEntities, stockPriceSupplyFilter, null);
                // Copies back the new resume point, which is null once a batch comes back empty.
                syncContext.LastAddedEntityId = Common.Sync.SyncSqlQueryService.CurrentLastEntityId;
                businessResult.Merge(resultEntities);
                if (!businessResult.IsSuccess)
                {
                    // On failure the added list stays empty, so no partial batch is sent.
                    return syncContext;
                }

                addedEntities = resultEntities.Value;
            }
			//Mode WS: on ne fait rien pour le moment
			return syncContext;
		}

		/// <summary>
		/// Met à jour les données reçues ; non pris en charge pour le stock des intrants
		/// </summary>
		/// <param name="syncContext">paramètres de synchronisation</param>
		/// <param name="addedEntities">entités à ajouter</param>
		/// <param name="updatedEntities">entités à modifier</param>
		/// <param name="deletedEntityIds">identifiants des entités à supprimer</param>
		/// <param name="switchedEntityIds">identifiants des entités substituées</param>
		/// <param name="businessResult">résultat métier</param>
		/// <returns>résutat de l'ajout</returns>
		public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<Object, Object> switchedEntityIds, out BusinessResult businessResult)
		{
			// Incoming stock changes are rejected; any call throws.
			throw new NotSupportedException();
		}
		#endregion ISyncService Members
	}
}
