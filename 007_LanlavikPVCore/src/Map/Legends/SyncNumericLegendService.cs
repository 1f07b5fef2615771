using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Map.Legends
{
  /// <summary>
  ///   Service for sync NumericLegend
  /// </summary>
  public class SyncNumericLegendService : SyncPCServiceBase<NumericLegendSettings, List<NumericLegendSettings>, FilterBase>, ISyncNumericLegendService
  {
    #region Overrides of SyncPCServiceBase<NumericLegendSettings,FilterBase>

    /// <summary>
    /// Add entities
    /// </summary>
    /// <param name="addedEntities">Entities added</param>
    /// <param name="filter">filter</param>
    /// <returns>Business response</returns>
    protected override BusinessResult AddEntities(List<NumericLegendSettings> addedEntities, FilterBase filter)
    {
      // Additions and updates share one save path, which inserts or updates as needed.
      return Save(addedEntities);
    }

    /// <summary>
    /// Delete entities
    /// </summary>
    /// <param name="deletedEntityIds"></param>
    /// <param name="filter">filter</param>
    /// <returns>Business response</returns>
    protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, FilterBase filter)
    {
      // Deletions sent from the PC are acknowledged with an empty success result and never
      // applied.
      return new BusinessResult(); // No upload deletion from PC
    }

    /// <summary>
    /// Load entities
    /// </summary>
    /// <param name="filter">Load filter</param>
    /// <returns>Loaded entities</returns>
    protected override BusinessResult<List<NumericLegendSettings>> LoadEntities(FilterBase filter)
    {
      BusinessResult<List<NumericLegendSettings>> br = new BusinessResult<List<NumericLegendSettings>>();
      using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
      {
        // Load NumericLegend
        NumericLegendDalService service = new NumericLegendDalService {Connect = session.Connection as Connect, Br = br};
        // The cast yields null if SyncLoad returns another collection type, so callers may get a
        // null Value on success.
        br.Value = service.SyncLoad(filter) as List<NumericLegendSettings>;
        if (br.IsSuccess)
        {
          session.Complete();
        }
      }
      return br;
    }

    /// <summary>
    /// Update entities
    /// </summary>
    /// <param name="updatedEntities">Updated entities</param>
    /// <param name="filter">filter</param>
    /// <returns>Business response</returns>
    protected override BusinessResult UpdateEntities(List<NumericLegendSettings> updatedEntities, FilterBase filter)
    {
      return Save(updatedEntities);
    }

    #endregion
    #region Privates

    /// <summary>
    /// Save Can be called from both Update or Create
    /// </summary>
    /// <param name="items">Items to save</param>
    /// <returns>Business response</returns>
    private static BusinessResult Save(IList<NumericLegendSettings> items)
    {
      BusinessResult br = new BusinessResult();
      using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
      {
        NumericLegendDalService service = new NumericLegendDalService { Connect = session.Connection as Connect, Br = br };
        service.Save(items);
        // Commit only when every item saved; any error recorded in br makes disposal roll back all
        // items together.
        if (br.IsSuccess)            
        { 
          session.Complete(); 
        }
      }
      return br;
    }

    #endregion
  }
}
