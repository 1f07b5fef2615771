/*
 * Removes a set of supports (the SupportIds) from actions, then either saves the reduced actions
 * or deletes the actions left with no other support. Execute first builds the status ids, then
 * finds the concerned actions by SQL or from ActionFilter.ActionIds, and splits them into actions
 * that keep another support and actions that do not. The kept actions are loaded, stripped of the
 * supports in their plots and in their equipment, third, harvest and supply facts, rescaled on
 * partial deletes, and saved; guidances tied to removed plots are then deleted. The private fields
 * carry state between these steps, so the Init and Load methods must run in the order Execute
 * uses. Each step returns early once BusinessResult holds an error violation.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Guidance;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Settings;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Core.Action
{
  /// <summary>
  /// Correspond à la suppression des supports d'un élément d'action ou global
  /// </summary>
  public class ActionSupportDeleter
  {
    /// <summary>
    /// Described a connect
    /// </summary>
    /// <value>
    /// The connect.
    /// </value>
    public Lanlavik.Progiciel.Data.Connect Connect { get; set; }
    /// <summary>
    /// Manager de droits spécifique au service appelant
    /// </summary>
    /// <value>
    /// The function manager.
    /// </value>
    public Lanlavik.Rights.FunctionManager FunctionManager { get; set; }
    /// <summary>
    /// Contient des informations génériques à tous les services (violations, ...)
    /// </summary>
    /// <value>
    /// The business result.
    /// </value>
    public BusinessResult BusinessResult { get; set; }
    /// <summary>
    /// Correspond au filtre pour rechercher la suppression des supports d'action
    /// </summary>
    /// <value>
    /// The action filter.
    /// </value>
    public ActionFilter ActionFilter { get; set; }
    /// <summary>
    /// Correspond aux Ids des supports à supprimer
    /// </summary>
    /// <value>
    /// The support ids.
    /// </value>
    public HashSet<Guid> SupportIds { get; set; }
    /// <summary>
    /// Correspond aux kinds du filtre de l'élément
    /// </summary>
    /// <value>
    /// The delete kinds.
    /// </value>
    public DeleteKinds DeleteKinds { get; set; }
    /// <summary>
    /// Correspond aux statuts des actions
    /// </summary>
    /// <value>
    /// The action statuses.
    /// </value>
    public ActionStatuses ActionStatuses { get; set; }

    /// <summary>
    /// Actions whose supply quantities were rescaled; UpdateIntakeDose recomputes their intake
    /// doses. It is reset at the start of every Execute.
    /// </summary>
    private ActionCollection _updatingIntakeDoseActions;
    /// <summary>
    /// Guidance ids of the plots being removed, gathered in UpdateActions and deleted in
    /// SaveActions unless the filter is in Sync mode.
    /// </summary>
    private List<Guid> _deletedGuidanceIds;
    /// <summary>
    /// Domain-level settings loaded in UpdateActions; IsSupplyYieldKept and IsHarvestYieldKept
    /// equal to zero allow quantities to be rescaled on partial deletes.
    /// </summary>
    private ActionDomainSettings _actionDomainSettings;
    /// <summary>
    /// Stays null when no action id is to be updated, which makes UpdateActions do nothing.
    /// </summary>
    private ActionCollection _actionsToUpdate;
    /// <summary>
    /// Concerned actions that still have at least one support outside SupportIds, or all concerned
    /// actions when CanDeleteAction is false.
    /// </summary>
    private HashSet<Guid> _actionIdsToUpdate;
    /// <summary>
    /// Actions linked to at least one support in SupportIds, or the ids given in
    /// ActionFilter.ActionIds; null after an SQL error.
    /// </summary>
    private HashSet<Guid> _concernedActionIds;
    /// <summary>
    /// Numeric status ids passed to both SQL queries as a table parameter.
    /// </summary>
    private HashSet<int> _actionStatusIds;
    private readonly ActionRule _actionRule = new ActionRule();

    /// <summary>
    /// Methode Execute
    /// </summary>
    public void Execute()
    {
      // Reset before the early returns so no action from an earlier call is carried over.
      _updatingIntakeDoseActions = new ActionCollection();

      if (!SupportIds.Any())
      {
        return;
      }

      // Status ids must exist before InitConcernedActionIds, whose query filters on them.
      InitActionsStatusIds();
      InitConcernedActionIds();

      if (_concernedActionIds is null || _concernedActionIds.Count == 0)
      {
        return;
      }

      // Needs _concernedActionIds, so it runs only after the empty and null check above.
      InitActionIdsToUpdate();

      if (BusinessResult.HasViolations(BusinessViolationLevel.Error)) { return; }

      // True only when a sync context exists and is in Sync mode; loading then runs in UI mode and
      // the Sync mode is restored right after.
      bool isLoadingModeUI = SyncSqlQueryService.CurrentSyncContext is not null && SyncSqlQueryService.CurrentSyncContext.LoadingMode == LoadingMode.Sync;
      if (isLoadingModeUI)
      {
        SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.UI;
      }

      LoadActionsToUpdate();

      if (isLoadingModeUI)
      {
        SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Sync;
      }

      if (BusinessResult.HasViolations(BusinessViolationLevel.Error)) { return; }

      // Created before UpdateActions, which adds to it for each removed plot with a guidance.
      _deletedGuidanceIds = new List<Guid>();

      // Updating comes before deleting because DeleteActions subtracts _actionIdsToUpdate from the
      // concerned ids.
      UpdateActions();

      if (BusinessResult.HasViolations(BusinessViolationLevel.Error)) { return; }
      DeleteActions();
    }

    private void UpdateActions()
    {
      if (_actionsToUpdate is null) { return; }

      InitActionDomainSettings();

      if (BusinessResult.HasViolations(BusinessViolationLevel.Error)) { return; }

      foreach (Common.Action.Action action in _actionsToUpdate)
      {
        // Surface that remains after the delete, summed before any plot is removed. Example: plots
        // of 2 and 3 with the 3 removed give 2.
        decimal workedSurfaceTotal = action.ActionPlots.Where(item => !SupportIds.Contains(item.SupportId)).Select(item => item.WorkedSurface).Sum();
        // All four helpers get the same remaining surface; on a partial delete they rescale
        // quantities of non-detail facts from it.
        DeleteActionEquipmentSupport(action, workedSurfaceTotal);
        DeleteActionThirdSupport(action, workedSurfaceTotal);
        DeleteActionHarvestsSupport(action, workedSurfaceTotal);
        DeleteActionSuppliesSupport(action, workedSurfaceTotal);

        foreach (ActionSupport actionSupport in action.ActionPlots)
        {
          // Guidance ids are read here because the plots carrying them are removed just below.
          if (SupportIds.Contains(actionSupport.SupportId) && !actionSupport.GuidanceId.IsNullOrEmpty())
          {
            _deletedGuidanceIds.Add((Guid)actionSupport.GuidanceId);
          }
        }
        // Plots are removed last so that UpdateDrenchVolume, called from the supplies step, still
        // sums the full surface.
        action.ActionPlots.RemoveAll(item => SupportIds.Contains(item.SupportId));
      }
      // Runs once after every action is stripped, for the actions flagged by the supplies step.
      UpdateIntakeDose();

      if (BusinessResult.HasViolations(BusinessViolationLevel.Error)) { return; }
      SaveActions();
    }

    private void SaveActions()
    {
      ActionDalService actionDalService = new();
      actionDalService.SetFunctionManager(FunctionManager);
      // Saves when actions were loaded or when actions may not be deleted.
      if (!(_actionsToUpdate is null) || !ActionFilter.CanDeleteAction)
      {
        ActionInfoLevels actionInfoLevels;
        ActionFilter actionFilter;

        // When deleting is not allowed, a fresh filter carries the removed support ids at the
        // ActionSupportAction level; otherwise the caller's filter is used at the
        // ActionSupportActionPlot level.
        if (!ActionFilter.CanDeleteAction)
        {
          actionInfoLevels = ActionInfoLevels.ActionSupportAction;
          actionFilter = GetActionFilter();
          actionFilter.SupportIds = SupportIds.ToList();
          actionFilter.CanDeleteAction = false;
        }
        else
        {
          actionInfoLevels = ActionInfoLevels.ActionSupportActionPlot;
          actionFilter = ActionFilter;
        }

        // Copies the import flag onto whichever filter is used.
        actionFilter.IsLaunchImport = ActionFilter.IsLaunchImport;
        actionDalService.UpdateActions(_actionsToUpdate, actionInfoLevels, actionFilter, Connect, BusinessResult);

        if (BusinessResult.HasViolations(BusinessViolationLevel.Error)) { return; }

        // Guidances of removed plots are deleted only when the filter info level is not Sync.
        if (ActionFilter.FilterInfoLevels != FilterInfoLevels.Sync)
        {
          GuidanceDalService guidanceDalService = new();
          BusinessResult.Merge(guidanceDalService.DeleteGuidances(new GuidanceFilter(), _deletedGuidanceIds, Connect));
        }
      }
    }

    private void DeleteActions()
    {
      ActionDalService actionDalService = new();
      actionDalService.SetFunctionManager(FunctionManager);

      // With CanDeleteAction false, nothing is deleted here; those actions were all kept and
      // updated instead.
      if (ActionFilter.CanDeleteAction)
      {
        // Actions whose every status-matching support is being removed. Example: concerned {A, B}
        // and to update {A} give {B}.
        List<Guid> actionIds = _concernedActionIds.Except(_actionIdsToUpdate).ToList();
        if (actionIds is not null && actionIds.Any())
        {
          // Inside a sync context the delete is marked as not complete; this changes the caller's
          // ActionFilter.
          if (SyncSqlQueryService.CurrentSyncContext is not null)
          {
            ActionFilter.IsCompleteDelete = false;
          }
          actionDalService.DeleteActions(actionIds, isPlotDeleted: true, ActionDeleteMode.DeleteSupports, ActionFilter, Connect, BusinessResult);
        }
      }
    }

    private void UpdateIntakeDose()
    {
      // Nothing to recompute when no supply was rescaled.
      if (!_updatingIntakeDoseActions.Any()) { return; }

      ActionDalService actionDalService = new();
      actionDalService.SetFunctionManager(FunctionManager);

      LoadListService loadListService = new();
      LookupUnitFilter lookupUnitFilter = new()
      {
        LoadingLevel = LoadingLevel.Child
      };
      // Units are loaded with their child level, and the load's own result is merged into
      // BusinessResult.
      LookupUnitCollection lookupUnitCollection = loadListService.LoadUnits(lookupUnitFilter, Connect, out BusinessResult businessResult);
      BusinessResult.Merge(businessResult);

      if (BusinessResult.HasViolations(BusinessViolationLevel.Error)) { return; }

      UnitSettings unitSettings = UnitSettingsDalService.Load(Connect, BusinessResult);

      if (BusinessResult.HasViolations(BusinessViolationLevel.Error)) { return; }

      // The unit used for plot surfaces is the settings entry whose PlotKindId matches the Plot
      // kind; First throws if that entry is absent. lookupUnit below is null when the unit list
      // lacks that id.
      Guid plotUnitId = unitSettings.PlotKindSurfaceUnitCollection.First(unit => unit.PlotKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(PlotKindSurfaceUnitType.Plot), CultureInfo.InvariantCulture)).UnitId;
      LookupUnit lookupUnit = lookupUnitCollection.FirstOrDefault(item => item.Id == plotUnitId);
      // Supplies are grouped by harvest year; the indexer below throws if an action's harvest year
      // has no entry.
      Dictionary<Guid, PV.Common.Supply.LookupSupplyCollection> lookupSupplyCollectionByHarvestYear = actionDalService.GetActionLookupSuppliesByHarvestYear(_updatingIntakeDoseActions, Connect, BusinessResult);
      if (BusinessResult.HasViolations(BusinessViolationLevel.Error)) { return; }

      // Distinct harvest year ids, so each year is loaded once.
      List<Guid> harvestYearIds = _updatingIntakeDoseActions.Select(a => a.ActionDescription.HarvestYearId).ToHashSet().ToList();
      HarvestYearCollection harvestYearCollection = new HarvestYearDalService().LoadHarvestYears(harvestYearIds, new HarvestYearFilter { LoadingLevel = LoadingLevel.OneLevel }, BusinessResult);
      if (BusinessResult.HasViolations(BusinessViolationLevel.Error)) { return; }

      foreach (Common.Action.Action updatingIntakeDoseAction in _updatingIntakeDoseActions)
      {
        // Looks the action up again by Id and takes the first one with that id.
        Common.Action.Action action = _updatingIntakeDoseActions.First(item => item.Id == updatingIntakeDoseAction.Id);
        Common.Supply.LookupSupplyCollection lookupSupplyCollection = lookupSupplyCollectionByHarvestYear[action.ActionDescription.HarvestYearId];
        // Year number of the action's harvest year, passed to the intake-dose rule.
        int actionYear = harvestYearCollection.First(hy => hy.Id == action.ActionDescription.HarvestYearId).YearId;
        action = _actionRule.UpdateIntakeDose(action, lookupSupplyCollection, lookupUnit, lookupUnitCollection, actionYear,
                                              false, null);
      }
    }

    private void InitActionDomainSettings()
    {
      ActionDomainSettingsDalService actionDomainSettingsDalService = new();

      // Settings are read at the Domain context level and cast to ActionDomainSettings.
      _actionDomainSettings = (ActionDomainSettings)actionDomainSettingsDalService.LoadSettings(PVContextLevel.Domain, Connect, out BusinessResult businessResult);
      BusinessResult.Merge(businessResult);
    }

    private static void UpdateDrenchVolume(Common.Action.Action action, decimal workedSurfaceTotal, short isSupplyYieldKept)
    {
      // Drench volume is left unchanged when the supply yield is kept, the volume is missing or
      // not positive, there are no plots, or no surface remains.
      if (isSupplyYieldKept is not 0 || action is null ||
         action.ActionDescription?.DrenchVolume is null or <= 0 || action.ActionPlots is null || workedSurfaceTotal == decimal.Zero)
      {
        return;
      }

      // Plots are still all present here, so this is the surface before the delete. Example:
      // volume 100, plots 2 and 3, 3 removed: 100 × 2 / 5 = 40.
      decimal surface = action.ActionPlots.Sum(item => item.WorkedSurface);
      if (surface > decimal.Zero)
      {
        action.ActionDescription.DrenchVolume = action.ActionDescription.DrenchVolume * (workedSurfaceTotal / surface);
      }
    }

    private void DeleteActionSuppliesSupport(Common.Action.Action action, decimal workedSurfaceTotal)
    {
      foreach (ActionSupply actionSupply in action.ActionSupplies)
      {
        // The detail check runs before the violation check, so it runs for every supply.
        bool actionSupplyIsDetail = _actionRule.ActionProdFactIsDetail(action, actionSupply);

        // An item is skipped when an error violation exists; in that case nothing is saved, so
        // the later supplies are left as loaded.
        if (BusinessResult.HasViolations(BusinessViolationLevel.Error)) { continue; }

        // Total quantity is taken before the removed supports' facts are dropped, so the rescale
        // can spread it over the remaining surface.
        decimal actionSupplyQuantity = actionSupply.ActionSupportProdFacts.Select(item => item.Quantity).Sum();
        actionSupply.ActionSupportProdFacts.RemoveAll(item => SupportIds.Contains(item.SupportId));
        // Only partial deletes of non-detail supplies with the supply yield not kept are rescaled;
        // only those actions get their intake dose recomputed.
        if (DeleteKinds == DeleteKinds.Partial && !actionSupplyIsDetail && _actionDomainSettings.IsSupplyYieldKept is 0)
        {
          _actionRule.UpdateActionSupportProdFactsQuantity(action, actionSupply.ActionSupportProdFacts, workedSurfaceTotal, actionSupplyQuantity);
          _updatingIntakeDoseActions.Add(action);
        }
      }

      // Drench volume is rescaled only on partial deletes.
      if (DeleteKinds == DeleteKinds.Partial)
      {
        UpdateDrenchVolume(action, workedSurfaceTotal, _actionDomainSettings.IsSupplyYieldKept);
      }
    }

    private void DeleteActionHarvestsSupport(Common.Action.Action action, decimal workedSurfaceTotal)
    {
      foreach (ActionHarvest actionHarvest in action.ActionHarvests)
      {
        bool actionHarvestIsDetail = _actionRule.ActionProdFactIsDetail(action, actionHarvest);

        // Harvests are skipped once an error violation exists; nothing is saved afterwards.
        if (BusinessResult.HasViolations(BusinessViolationLevel.Error)) { continue; }

        // Same rule as for supplies but driven by IsHarvestYieldKept; harvests do not take part in
        // intake doses.
        if (DeleteKinds == DeleteKinds.Partial && !actionHarvestIsDetail && _actionDomainSettings.IsHarvestYieldKept is 0)
        {
          decimal actionHarvestQuantity = actionHarvest.ActionSupportProdFacts.Select(item => item.Quantity).Sum();
          actionHarvest.ActionSupportProdFacts.RemoveAll(item => SupportIds.Contains(item.SupportId));

          _actionRule.UpdateActionSupportProdFactsQuantity(action, actionHarvest.ActionSupportProdFacts, workedSurfaceTotal, actionHarvestQuantity);
        }
        else
        {
          // Removed supports' facts are dropped without touching the remaining quantities.
          actionHarvest.ActionSupportProdFacts.RemoveAll(item => SupportIds.Contains(item.SupportId));
        }
      }
    }

    private void DeleteActionThirdSupport(Common.Action.Action action, decimal workedSurfaceTotal)
    {
      foreach (ActionThird actionThird in action.ActionThirds)
      {
        bool actionThirdIsDetail = _actionRule.ActionProdFactIsDetail(action, actionThird);

        // Third facts are rescaled on partial non-detail deletes regardless of the domain yield
        // settings.
        if (DeleteKinds == DeleteKinds.Partial && !actionThirdIsDetail)
        {
          // On doit recalculer actionThirdQuantity avant le suppression du support
          // car elle est calculée d'après ce dnier.
          decimal actionThirdQuantity = actionThird.ActionSupportProdFacts.Select(item => item.Quantity).Sum();
          // Piece-work quantity is summed before removal too and rescaled separately from the
          // quantity.
          decimal actionThirdPieceWorkQuantity = actionThird.ActionSupportProdFacts.Select(item => item.PieceWorkQuantity).Sum();
          actionThird.ActionSupportProdFacts.RemoveAll(item => SupportIds.Contains(item.SupportId));

          _actionRule.UpdateActionSupportProdFactsQuantity(action, actionThird.ActionSupportProdFacts, workedSurfaceTotal, actionThirdQuantity);
          ActionRule.UpdatePieceWorkQuantity(action, actionThird.ActionSupportProdFacts, workedSurfaceTotal, actionThirdPieceWorkQuantity);
        }
        else
        {
          actionThird.ActionSupportProdFacts.RemoveAll(item => SupportIds.Contains(item.SupportId));
        }
      }
    }

    private void DeleteActionEquipmentSupport(Common.Action.Action action, decimal workedSurfaceTotal)
    {
      foreach (ActionEquipment actionEquipment in action.ActionEquipments)
      {
        bool actionEquipmentIsDetail = _actionRule.ActionProdFactIsDetail(action, actionEquipment);

        // Same rule as for third facts, with only the quantity rescaled.
        if (DeleteKinds == DeleteKinds.Partial && !actionEquipmentIsDetail)
        {
          decimal actionEquipmentQuantity = actionEquipment.ActionSupportProdFacts.Select(item => item.Quantity).Sum();
          actionEquipment.ActionSupportProdFacts.RemoveAll(item => SupportIds.Contains(item.SupportId));

          _actionRule.UpdateActionSupportProdFactsQuantity(action, actionEquipment.ActionSupportProdFacts, workedSurfaceTotal, actionEquipmentQuantity);
        }
        else
        {
          actionEquipment.ActionSupportProdFacts.RemoveAll(item => SupportIds.Contains(item.SupportId));
        }
      }
    }

    private void LoadActionsToUpdate()
    {
      // Reset so that a run with no ids to update leaves UpdateActions with nothing to do.
      _actionsToUpdate = null;

      ActionDalService actionDalService = new();
      actionDalService.SetFunctionManager(FunctionManager);

      if (_actionIdsToUpdate.Count > 0)
      {
        ActionInfoLevels actionInfoLevels = ActionInfoLevels.ActionSupportActionPlot;
        // The ids reach the filter only in Sync mode, where GetActionFilter sets them as the ids
        // to load.
        ActionFilter actionFilter = GetActionFilter(actionIds: _actionIdsToUpdate.ToList());

        _actionsToUpdate = actionDalService.LoadActionsWithDependencies(_actionIdsToUpdate.ToList(), LoadingLevel.OneLevel, actionInfoLevels, actionFilter, Connect, BusinessResult);
      }
    }

    private void InitActionIdsToUpdate()
    {
      // When actions may not be deleted, every concerned action is updated, even one losing all
      // its supports.
      if (!ActionFilter.CanDeleteAction)
      {
        _actionIdsToUpdate = _concernedActionIds;
        return;
      }

      _actionIdsToUpdate = GetActionIdsToUpdate();
    }

    private void InitConcernedActionIds()
    {
      // Ids given in the filter take precedence; they are used as they are, without the query or
      // its status filter.
      if (ActionFilter.ActionIds is not null && ActionFilter.ActionIds.Count > 0)
      {
        _concernedActionIds = new HashSet<Guid>(ActionFilter.ActionIds);
        return;
      }
      _concernedActionIds = GetActionIdsConcernedByPlotDelete();
    }

    private void InitActionsStatusIds()
    {
      _actionStatusIds = [];

      // ActionStatuses.None means no filter, so every declared value of the enum is added;
      // otherwise only the selected flags.
      if (ActionStatuses == ActionStatuses.None)
      {
        foreach (ActionStatuses actionStatus in (ActionStatuses[])Enum.GetValues(typeof(ActionStatuses)))
        {
          // The data value of each status must parse as an integer, or int.Parse throws.
          _actionStatusIds.Add(int.Parse(Lanlavik.Data.EnumHelper.GetDataValue(actionStatus), CultureInfo.InvariantCulture));
        }
      }
      else
      {
        foreach (ActionStatuses actionStatus in EnumHelperPV.GetAllSelectedItems(ActionStatuses))
        {
          _actionStatusIds.Add(int.Parse(Lanlavik.Data.EnumHelper.GetDataValue(actionStatus), CultureInfo.InvariantCulture));
        }
      }
    }

    private HashSet<Guid> GetActionIdsConcernedByPlotDelete()
    {
      HashSet<Guid> actionIds = [];
      // A local connection is taken from Connect and handed back in the finally block.
      Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(Connect);
      // Distinct actions in the current domain with a support in SupportIds and a status in
      // _actionStatusIds.
      string sqlRequest = @"  SELECT DISTINCT ActionId
                                    FROM PV.ActionSupport
                                        INNER JOIN PV.Action ON (PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId)
                                    WHERE PV.ActionSupport.SupportId IN (SELECT Id FROM @SupportIds)
                                        AND PV.Action.ActionStatusId IN (SELECT Id FROM @ActionStatusIds)
                                        AND PV.ActionSupport.DomainId = @DomainId";

      try
      {
        using (Microsoft.Data.SqlClient.SqlCommand sqlCommand = connectLocal.CreateSqlCommand(sqlRequest))
        {
          sqlCommand.Parameters.Clear();
          sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
          sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupportIds", SupportIds));
          sqlCommand.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ActionStatusIds", _actionStatusIds));

          using (Microsoft.Data.SqlClient.SqlDataReader reader = sqlCommand.ExecuteReader())
          {
            while (reader.Read())
            {
              actionIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "ActionId"));
            }
          }
        }
      }
      catch (Microsoft.Data.SqlClient.SqlException exception)
      {
        // SQL errors become violations in BusinessResult, and null is returned; Execute treats
        // null as nothing to do.
        SqlDataExceptionHandlerActionSupport sqlExceptionHandler = new();
        sqlExceptionHandler.Analyze(exception, BusinessResult);
        return null;
      }
      finally
      {
        DalHelper.DisposeConnectLocal(connectLocal, Connect);
      }

      return actionIds;
    }

    private HashSet<Guid> GetActionIdsToUpdate()
    {
      HashSet<Guid> actionIds = [];
      Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(Connect);

      // Concerned actions that keep at least one support outside SupportIds. Example: A with
      // supports s1 and s2 and B with only s1, deleting s1, return A only.
      string sqlRequest = @"  SELECT DISTINCT ActionId
                                    FROM PV.ActionSupport
                                        INNER JOIN PV.Action ON (PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId)
                                    WHERE PV.ActionSupport.ActionId IN (SELECT Id FROM @ActionIds)
                                        AND PV.ActionSupport.SupportId NOT IN (SELECT Id FROM @SupportIds)
                                        AND PV.Action.ActionStatusId IN (SELECT Id FROM @ActionStatusIds)
                                        AND PV.ActionSupport.DomainId = @DomainId ;";

      try
      {
        using (Microsoft.Data.SqlClient.SqlCommand sqlCommand = connectLocal.CreateSqlCommand(sqlRequest))
        {
          sqlCommand.Parameters.Clear();
          sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
          sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupportIds", SupportIds));
          sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", _concernedActionIds));
          sqlCommand.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ActionStatusIds", _actionStatusIds));

          using (Microsoft.Data.SqlClient.SqlDataReader reader = sqlCommand.ExecuteReader())
          {
            while (reader.Read())
            {
              actionIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "ActionId"));
            }
          }
        }
      }
      catch (Microsoft.Data.SqlClient.SqlException exception)
      {
        SqlDataExceptionHandlerActionSupport sqlExceptionHandler = new();
        sqlExceptionHandler.Analyze(exception, BusinessResult);
        // Null signals the SQL error already recorded in BusinessResult.
        return null;
      }
      finally
      {
        DalHelper.DisposeConnectLocal(connectLocal, Connect);
      }

      return actionIds;
    }

    private ActionFilter GetActionFilter(List<Guid> actionIds = null, bool loadOnlyVisibleActions = false)
    {
      // The new filter copies only the caller's info level; other caller settings are not carried
      // over.
      ActionFilter actionFilter = new()
      {
        FilterInfoLevels = ActionFilter.FilterInfoLevels,
        LoadOnlyVisibleActions = loadOnlyVisibleActions
      };

      // In Sync mode the filter loads exactly the given ids with every action status.
      if (ActionFilter.FilterInfoLevels == FilterInfoLevels.Sync)
      {
        actionFilter.SyncFilter = new SyncFilter();
        actionFilter.SyncFilter.IdsToLoad = actionIds;
        actionFilter.SyncFilter.ActionStatuses = ActionStatuses.All;
      }

      return actionFilter;
    }
  }
}
