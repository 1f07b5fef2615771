/*
 * Loads lookup equipment through ILoadEquipmentService and caches the results per query, then
 * narrows them on the client. ConvertToCachedQuery clears the filter fields that only affect
 * display, so queries that differ only in those fields share one cached query.
 * QueryCacheDescription_AreEqualsEvent decides whether a new query matches a cached one.
 * GetDisplayableEntities runs each cached equipment through CanDisplayEntity and sorts the
 * survivors by name. Each instance also subscribes to equipment change notifications and calls
 * Invalidate when data really changed.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Rights;
using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;

namespace Lanlavik.PV.Core.Equipment
{
  /// <summary>
  /// Data provider to load Equipment from a filter.
  /// </summary>
  public class LookupEquipmentDataProvider : QueryPVDataProviderBase<LookupEquipmentDataProvider, global::System.Guid, LookupEquipment, LookupEquipmentFilter>
  {
    /// <summary>
    /// Static constructor. Parameter cannot be passed.
    /// </summary>
    static LookupEquipmentDataProvider()
    {
      // The cache description is set once per type with PublicIndividual scope, and the equality
      // handler is attached right after it.
      LookupEquipmentDataProvider.Description.QueryCacheDescription = new QueryCacheDescription<global::System.Guid, LookupEquipment, LookupEquipmentFilter>(ObjectScope.PublicIndividual);
      LookupEquipmentDataProvider.Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LookupEquipmentDataProvider"/> class.
    /// </summary>
    public LookupEquipmentDataProvider() : base()
    {
      // Each provider instance listens to the shared equipment-changed notifier, so edits made
      // elsewhere reach every open lookup.
      this.InstanceFor<UINotifier<DataChangedNotifierEventArgs>>(EquipmentChangedNotifierDescriptions.EquipmentChangedNotifierDescription).Notified += this.LookupEquipmentDataProvider_Notified;
    }
    #region Event(s) subscription method(s)

    private void LookupEquipmentDataProvider_Notified(object sender, DataChangedNotifierEventArgs e)
    {
      // A null argument or a NoChange action is ignored, so only real changes call Invalidate.
      if (e != null && e.Action != StateContextInfoLevel.NoChange)
      {
        this.Invalidate();
      }
    }

    private static bool QueryCacheDescription_AreEqualsEvent(LookupEquipmentFilter publicQuery, LookupEquipmentFilter cachedQuery)
    {
      // The base comparison runs first; the equipment-specific fields are checked only when it
      // already reports equality.
      bool isEqual = QueryPVDataProviderBase<LookupEquipmentDataProvider, global::System.Guid, LookupEquipment, LookupEquipmentFilter>.AreEqualsEvent(publicQuery, cachedQuery);
      if (isEqual)
      {
        // Only the filter fields that ConvertToCachedQuery keeps are compared; the fields it
        // resets are applied on the client by CanDisplayEntity.
        isEqual = EqualsHelper<global::System.Guid>.AreEquals(publicQuery.FarmGroupIds, cachedQuery.FarmGroupIds)
            && publicQuery.HarvestYearId == cachedQuery.HarvestYearId
            && publicQuery.IsFilterEnable == cachedQuery.IsFilterEnable
            && publicQuery.UsedActionOnly == cachedQuery.UsedActionOnly;
      }
      return isEqual;
    }

    #endregion

    /// <summary>
    /// Loads the query data.
    /// </summary>
    /// <param name="query">The query.</param>
    /// <param name="businessResult">The business result.</param>
    /// <returns>Query data</returns>
    protected override IEnumerable<LookupEquipment> LoadData(LookupEquipmentFilter query, out BusinessResult businessResult)
    {
      // Loading is delegated to the service, and the business result from the service is passed
      // back through the out parameter.
      return ServiceProviderHelper<ILoadEquipmentService>.Instance.LoadEquipments(query, out businessResult);
    }

    /// <summary>
    /// Gets values display for the specified query
    /// </summary>
    /// <param name="values">The values.</param>
    /// <param name="parameters">The query.</param>
    /// <returns>
    /// The values to display
    /// </returns>
    protected override IEnumerable<LookupEquipment> GetDisplayableEntities(IEnumerable<LookupEquipment> values, LookupEquipmentFilter parameters)
    {
      List<LookupFarmGroup> farmGroup = new List<LookupFarmGroup>();
      if (parameters.FarmGroupIds != null && parameters.FarmGroupIds.Any())
      {
        LookupFarmGroupDataProvider LookupFarmGroupdataProvider = this.InstanceFor<LookupFarmGroupDataProvider>(LookupFarmGroupDataProvider.Description);
        LookupFarmGroupFilter LookupFarmGroupparameters = new LookupFarmGroupFilter();
        LookupFarmGroupparameters.IdsToLoad = new HashSet<global::System.Guid>(parameters.FarmGroupIds);
        LookupFarmGroupparameters.LoadingLevel = LoadingLevel.Short;
        BusinessResult businessResult;
        // All requested farm groups are loaded in one call, using IdsToLoad at Short level, before
        // the per-id GetEntity calls below.
        LookupFarmGroupdataProvider.GetEntities(LookupFarmGroupparameters, out businessResult);
        foreach (global::System.Guid farmGroupId in parameters.FarmGroupIds)
        {
          farmGroup.Add(this.InstanceFor<LookupFarmGroupDataProvider>(LookupFarmGroupDataProvider.Description).GetEntity(farmGroupId));
        }
      }

      List<LookupEquipment> displayableEquipments = new List<LookupEquipment>();
      foreach (LookupEquipment equipment in values)
      {
        // The filter fields that ConvertToCachedQuery cleared are applied here, against the
        // caller's original query.
        if (CanDisplayEntity(equipment, parameters))
        {
          displayableEquipments.Add(equipment);
        }
      }
      // Results are returned sorted by Name.
      return displayableEquipments.OrderBy(equipment => equipment.Name);
    }

    private static bool CanDisplayEntity(LookupEquipment equipment, LookupEquipmentFilter parameters)
    {
      bool AccesserMatérielExtérieur;
      BuiltInFunctionInfo bfiAccesserMatérielExtérieur = FunctionManager.Instance.GetFunction("29");
      // The flag is true only when function "29" exists and its right is not NoRight; function
      // "30" below follows the same rule.
      if ((bfiAccesserMatérielExtérieur != null) && (bfiAccesserMatérielExtérieur.RightType != RightType.NoRight))
      {
        AccesserMatérielExtérieur = true;
      }
      else
      {
        AccesserMatérielExtérieur = false;
      }

      bool AccesserMatériel;
      BuiltInFunctionInfo bfiAccesserMatériel = FunctionManager.Instance.GetFunction("30");
      if ((bfiAccesserMatériel != null) && (bfiAccesserMatériel.RightType != RightType.NoRight))
      {
        AccesserMatériel = true;
      }
      else
      {
        AccesserMatériel = false;
      }

      // The equipment named by CurrentEquipmentId is always displayed, even when it fails every
      // other test.
      if (parameters.CurrentEquipmentId != equipment.Id)
      {
        // Equipment passes this step if IsVisible equals 1, if UsedActionOnly is set, or if it is
        // among SelectedKeys.
        if (equipment.IsVisible == 1 || parameters.UsedActionOnly || (parameters.SelectedKeys != null && parameters.SelectedKeys.Contains(equipment.Id)))
        {
          // EquipmentIds is an exclusion list, so any equipment whose id appears in it is hidden.
          if (parameters.EquipmentIds == null || !parameters.EquipmentIds.Contains(equipment.Id))
          {
            // The equipment's kind bits must all lie within the filter's bits. With a filter of
            // A|B, equipment A passes, but equipment A|C fails because A differs from A|C.
            if ((parameters.EquipmentKindKinds == EquipmentKindKinds.None) || ((equipment.EquipmentKindKind & parameters.EquipmentKindKinds) == equipment.EquipmentKindKind))
            {
              // Because & binds tighter than ||, equipment without a company name needs the "30"
              // right, and equipment with a company name needs the "29" right.
              if (string.IsNullOrEmpty(equipment.CompanyName) & AccesserMatériel || !string.IsNullOrEmpty(equipment.CompanyName) & AccesserMatérielExtérieur)
              {
                // Equipment that has a CompanyId, when the "29" right is held and InputKind is not
                // All, takes the else branch and skips the farm-group test.
                if ((equipment.CompanyId.HasValue & AccesserMatérielExtérieur) == false || parameters.InputKind == InputKinds.All)
                {
                  // A null or empty FarmGroupIds accepts everything; otherwise the equipment's
                  // FarmGroupId must be in the list.
                  if (parameters.FarmGroupIds == null || (equipment.FarmGroupId != null && parameters.FarmGroupIds.Contains(equipment.FarmGroupId.Value)) || !parameters.FarmGroupIds.Any())
                  {
                    return true;
                  }
                }
                else
                {
                  return true;
                }
              }
            }
          }
        }
        return false;
      }
      return true;
    }

    /// <summary>
    /// Gets the entity by query.
    /// </summary>
    /// <param name="query">The query.</param>
    /// <param name="cachedEntities">The cached entities.</param>
    /// <returns>The entity to return or null if no entity in cache corresponding to query.</returns>
    protected override LookupEquipment GetEntityByQuery(LookupEquipmentFilter query, IEnumerable<LookupEquipment> cachedEntities)
    {
      // Only an Entity-level query with a FilterValue is resolved from the cache; the first
      // equipment whose Name matches exactly is returned.
      if (query.LoadingLevel == LoadingLevel.Entity && query.FilterValue != null)
      {
        return cachedEntities.FirstOrDefault(equipment => equipment.Name == query.FilterValue);
      }
      return null;
    }

    /// <summary>
    /// Converts the query given in parameter to a query used to cache matching entities from backend.
    /// </summary>
    /// <param name="publicQuery">The public query to convert</param>
    /// <returns>A copy of publicQuery passed in parameter</returns>
    protected override LookupEquipmentFilter ConvertToCachedQuery(LookupEquipmentFilter publicQuery)
    {
      // Fields are reset on the copy made by the base class, so publicQuery itself is left
      // unchanged.
      LookupEquipmentFilter result = base.ConvertToCachedQuery(publicQuery);

      result.CompanyNameOverrideRightType = RightType.NoRight;
      result.CurrentEquipmentId = global::System.Guid.Empty;
      result.EquipmentIds = null;
      result.EquipmentKindKinds = EquipmentKindKinds.None;
      result.InputKind = InputKinds.None;
      result.IsFilterShown = false;

      return result;
    }
  }
}
