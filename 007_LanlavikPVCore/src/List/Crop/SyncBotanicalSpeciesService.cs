/*
 * Synchronizes botanical species in one pass: on load, every species of the Lanlavik domain is
 * returned as added, and updates are accepted without being stored. LoadData sets the shared
 * SyncSqlQueryService context to the Add action before calling the DAL, merges the DAL result into
 * its own, then clears the context's last-id markers and returns the same context instance.
 */
using System.Collections;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Sync;
using Lanlavik.PV.Common.List;

namespace Lanlavik.PV.Core.List.Crop
{
  /// <summary>
  /// Implementation du service de synchronisation des espèces botaniques
  /// </summary>
  public class SyncBotanicalSpeciesService : SyncServiceBase, ISyncBotanicalSpeciesService
  {
    #region ISyncService Members
    /// <summary>
    /// <see cref="ISyncService.LoadData"/>
    /// </summary>
    public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
    {
      ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            
      // Only the added output is filled from the database; updated and deleted stay empty
      // collections.
      addedEntities = null;
      updatedEntities = new BotanicalSpeciesCollection();
      deletedEntityIds = new List<int>();
      businessResult = new BusinessResult();

      // MinimalInfKeyAndDesc is the level that makes the DAL pass true to CheckSyncNullParameter.
      BotanicalSpeciesFilter botanicalSpeciesFilter = new BotanicalSpeciesFilter
        {
          SyncFilter = syncContext.Parameters,
          FilterInfoLevels = FilterInfoLevels.MinimalInfKeyAndDesc,
        };

      // The context is set on a static service before the DAL call, so it is state shared across
      // calls.
      SyncSqlQueryService.CurrentSyncContext = syncContext;
      SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;

      // A null connection makes the DAL open its own local connection and choose its own scope
      // option.
      var resBotanicalSpecies = new BotanicalSpeciesDalService().LoadBotanicalSpecies(botanicalSpeciesFilter, null);

      // After a SQL error the DAL result carries no Value, so addedEntities is null.
      addedEntities = resBotanicalSpecies.Value;
      
      businessResult.Merge(resBotanicalSpecies);
      
      // reset infos
      syncContext.LastAddedEntityId = null;
      syncContext.LastUpdatedEntityId = null;
      syncContext.LastDeletedEntityId = null;

      return syncContext;
    }

    /// <summary>
    /// <see cref="ISyncService.UpdateData"/>
    /// </summary>
    public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
    {
      ParameterHelper.CheckNullParameter(syncContext, "syncContext");
      ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
      ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
      ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

      businessResult = new BusinessResult();

      // Nothing sent by the client is stored; the arguments are only checked for null.
      return new UpdateDataResult();
    }
    #endregion
  }
}
