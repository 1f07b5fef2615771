/*
 * Lets the user load, edit and save exclusion causes tied to map objects on the current map sheet.
 * A load first counts the matching causes, then reads them from the service page by page, using
 * the last loaded id as a cursor, until a page comes back empty. A save pairs each added or
 * modified cause with its map object and sends them, with the ids of deleted causes, in one Update
 * call; it then refreshes the map, and after a deletion it schedules a sheet refresh for the
 * after-save step. While a cause-copy tool is running it takes over validate, cancel and the
 * sidebar title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Map.Spreading.CauseCopying;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.Windows.Controls;
using System.Windows;
using Lanlavik.Windows.Rights;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Map.Spreading
{
  public class InputExclusionCauseModule : PVModule<ExclusionCause, ExclusionCauseView>
  {
    internal static readonly ObjectDescription<InputExclusionCauseModule> Description = new ObjectDescription<InputExclusionCauseModule>(
      ObjectScope.Session);

    /// <summary>
    /// Created on first use by Filter. It holds the sheet id, the paging cursor and the threshold
    /// flag that the load handler changes.
    /// </summary>
    private ExclusionCauseFilter _filter;
    /// <summary>
    /// Set by the save handler only when causes were deleted. The after-save handler reads it and
    /// then clears it.
    /// </summary>
    private List<LookupSheet> _invalidatedSheets;
    /// <summary>
    /// Cached surface unit, resolved on first read once UnitSettings is available.
    /// </summary>
    private LookupUnit _surfaceLookupUnit;

    public ExclusionCauseFilter Filter => _filter ?? (_filter = new ExclusionCauseFilter());

    public override DefaultFilterSettings DefaultFilter
    {
      get => Filter.DefaultFilterSettings;
      set => Filter.DefaultFilterSettings = value;
    }

    public override FilterBase GetBusinessFilter() { return Filter; }

    public static Visibility CauseCopyVisibility
    {
      get
      {
        // Visible only when the function keyed "262" exists with at least ViewAndCreation right
        // and the function keyed "185" grants creation. Otherwise it is collapsed.
        var fun = FunctionManager.Instance.GetFunction("262");

        if (fun != null && fun.RightType >= RightType.ViewAndCreation && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "185"))
          return Visibility.Visible;

        return Visibility.Collapsed;
      }
    }

    public InputExclusionCauseModule()
      : base(UIModuleBaseOptions.ValidationScopeStable)
    {
      // Load, save and after-save handlers run in that lifecycle order. The after-save step
      // depends on state the save handler leaves in _invalidatedSheets.
      Manager.LoadExecuted += Manager_LoadExecuted;
      Manager.SaveExecuted += Manager_SaveExecuted;
      Manager.AfterSaveExecuted += Manager_AfterSaveExecuted;

      CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;

      ExclusionCauseView.ExclusionCauseViewInstance.SetDefaultValues += ExclusionCauseViewInstance_SetDefaultValues;
      ExclusionCauseView.ExclusionCauseViewInstance.Validating += ExclusionCauseViewInstance_Validating;

      LookupFarmGroupModule.LookupEvents[ExclusionCauseView.FarmGroupIdProperty].Initialize += LookupFarmGroupId_Initialize;
    }

    private void LookupFarmGroupId_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmGroupFilter> e)
    {
      // With filter params, the lookup loads intersected data matching the criteria text. With
      // none, it loads all data only for the FilterBehind trigger and otherwise keeps its default
      // loading level.
      if (e.FilterParams != null)
      {
        e.Params.LoadingLevel = LoadingLevel.LoadIntersectedData;
        e.Params.FilterValue = e.FilterParams.Criteria.ToString();
      }
      else if (e.CurrentTrigger == InitializeTrigger.FilterBehind)
        e.Params.LoadingLevel = LoadingLevel.LoadAllData;

      // The lookup is always narrowed to the farm groups of the default filter. It preselects the
      // current item's farm group when that group is set.
      e.Params.FarmGroupIds = DefaultFilter.FarmGroupIds;

      if (CurrentItems.CurrentItem != null && !CurrentItems.CurrentItem.FarmGroupId.IsNullOrEmpty())
        e.Params.SelectedKeys = new HashSet<Guid>() { CurrentItems.CurrentItem.FarmGroupId };
    }

    private void ExclusionCauseViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<ExclusionCause, ExclusionCauseView> e)
    {
      ExclusionCauseRule.SetDefaultValues(e.NewEntity, LookupActiveSheet.RightLinkLevel, Filter.DefaultFilterSettings, CurrentObjectBusinessKindToAdd.Id);
    }

    private void ExclusionCauseViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<ExclusionCause, ExclusionCauseView> e)
    {
      ExclusionCauseRule.Validate(e.BusinessResult, e.EntityView.UpdatingEntity, LookupActiveSheet.RightLinkLevel);
    }

    private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<ExclusionCauseView> e)
    {
      e.Message = new ExclusionCauseDeleteManager(e.DeleteItems).GetDeleteRequestMessage(false);
    }

    public void LoadData()
    {
      // The sheet id must be set before the default load runs, because the load handler passes
      // this filter to the service.
      Filter.SheetId = MapCategorySheetView.LookupSheet.Id;

      Manager.LoadExecutedDefault(this);
    }

    private void Manager_LoadExecuted(object sender, ExecutedEventArgs e)
    {
      var result = new BusinessResult();

      // The total is counted with the threshold off. The threshold is switched back on before the
      // paged loads below, which rely on it.
      Filter.RespectThreshold = false;
      var countResult = ServiceProviderHelper<IInputExclusionCauseService>.Instance.Count(Filter);

      result.Merge(countResult);
      Filter.RespectThreshold = true;

      // Resets the cursor so the first page starts from the beginning.
      Filter.LastLoadedId = Guid.Empty;
      var loadedCauseList = new List<ExclusionCause>();
      var message = ApplicationResources.Instance.GetString("Core.Map.Spreading.ExclusionCause.LoadingMessage");
      using (var wait = new Wait(countResult.Value, message, true))
      {
        while (true)
        {
          var loadResult = ServiceProviderHelper<IInputExclusionCauseService>.Instance.Load(Filter);
          result.Merge(loadResult);
          // Only an empty page ends the loop. For example, pages of 500, 500 and 0 rows collect
          // 1000 causes in three Load calls.
          if (loadResult.Value.Count == 0)
            break;

          loadedCauseList.AddRange(loadResult.Value);

          // The next page starts after the id of the last cause collected so far.
          Filter.LastLoadedId = loadedCauseList[loadedCauseList.Count - 1].Id;

          // Min keeps the progress bar at the counted total even if more rows arrive than were
          // counted.
          wait.Position = Math.Min(loadedCauseList.Count, countResult.Value);
        }
      }

      // Entities are replaced only when the count and every page succeeded. On failure the
      // collected causes are discarded.
      if (CheckBusinessResult(result))
        CurrentEntities.LoadFrom(loadedCauseList);
    }

    private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
    {
      // When the active tool is the modification tool, only modified causes that have a modified
      // map object are sent.
      var result = ServiceProviderHelper<IInputExclusionCauseService>.Instance.Update(GetAdded(), GetModified((PVMapEngine.ActiveTool is Map.ModificationTool)), DeletedEntities.Select(item => item.Id).ToList());

      CheckBusinessResult(result);
      e.Success = result.IsSuccess;

      if (result.IsSuccess)
      {
        // Deleted causes are left out of the refresh, because only added and modified map object
        // ids are collected.
        var refreshMapIds = AddedEntities.Select(item => item.MapObjectId).Concat(ModifiedEntities.Select(item => item.MapObjectId)).ToList();

        RefreshMapAspects(refreshMapIds);
        RefreshLabels(refreshMapIds);
        RefreshLegend();

        // Take(1) keeps only the first sheet of the exclusion-cause kind. If there is no such
        // sheet, the list is empty.
        if (DeletedEntities.Count != 0)
          _invalidatedSheets = SheetModule.GetSheets().Select(item => item.LookupSheet).Where(item => item.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.ExclusionCauses).Take(1).ToList();
      }
    }

    private void Manager_AfterSaveExecuted(object sender, ExecutedEventArgs e)
    {
      // The refresh is deferred until after the save and runs once, because the field is cleared
      // right after it.
      if (_invalidatedSheets != null)
      {
        RefreshData(null, _invalidatedSheets, false, false, false);
        _invalidatedSheets = null;
      }
    }

    /// <summary>
    /// Returns an empty list when nothing was added. Otherwise each added cause is matched to its
    /// map object by MapObjectId through the dictionary indexer, which throws if no added map
    /// object has that id. ToDictionary also throws on duplicate map object ids.
    /// </summary>
    private List<ExclusionCauseMapObject> GetAdded()
    {
      if (AddedEntities.Count == 0)
        return new List<ExclusionCauseMapObject>();

      var mapObjects = GetAddedMapObjects().ToDictionary(item => item.Id);

      foreach (var mapObject in mapObjects.Values)
        mapObject.SheetId = MapCategorySheetView.SheetId;

      // The object business kind is taken from the current sheet's kind, matched on the object
      // kind chosen for adding. The cause and its map object both receive its id.
      var objectBusinessKind = MapCategorySheetView.LookupSheet.SheetBusinessKind.ObjectBusinessKinds.Find(item => item.ObjectKind == CurrentObjectBusinessKindToAdd.ObjectKind);

      var exclusionCauseMapObjects = AddedEntities.Select(item => new ExclusionCauseMapObject()
      {
        Cause = item,
        MapObject = mapObjects[item.MapObjectId]
      }).ToList();

      foreach (var exclusionCauseMapObject in exclusionCauseMapObjects)
      {
        exclusionCauseMapObject.Cause.ObjectBusinessKindId = objectBusinessKind.Id;
        exclusionCauseMapObject.MapObject.ObjectBusinessKindId = objectBusinessKind.Id;
      }

      return exclusionCauseMapObjects;
    }

    /// <summary>
    /// Each modified cause is paired with its modified map object, or with null when only the cause
    /// changed. For example, with 3 modified causes of which 1 has a geometry change, passing true
    /// returns 1 pair and passing false returns 3.
    /// </summary>
    private List<ExclusionCauseMapObject> GetModified(bool onlyGeometryModified)
    {
      if (ModifiedEntities.Count == 0)
        return new List<ExclusionCauseMapObject>();

      var mapObjects = GetModifiedMapObjects().ToDictionary(item => item.Id);
      var result = new List<ExclusionCauseMapObject>(ModifiedEntities.Count);

      foreach (var item in ModifiedEntities)
      {
        var exclusionCauseMapObject = new ExclusionCauseMapObject();
        exclusionCauseMapObject.Cause = item;
        mapObjects.TryGetValue(item.MapObjectId, out var mapObject);
        exclusionCauseMapObject.MapObject = mapObject;

        if (onlyGeometryModified)
        {
          if (exclusionCauseMapObject.MapObject != null)
            result.Add(exclusionCauseMapObject);
        }
        else
          result.Add(exclusionCauseMapObject);
      }

      return result;
    }
    /// <summary>
    /// Copying is active exactly while a cause-copy module is held.
    /// </summary>
    public bool IsCauseCopying => CauseCopyToolModule != null;

    public CauseCopyToolModule CauseCopyToolModule { get; private set; }

    public static readonly ViewCommandProperty<InputExclusionCauseModule> CauseCopyToolCommandProperty =
      new ViewCommandProperty<InputExclusionCauseModule>(nameof(CauseCopyToolCommand), CauseCopyToolExecute);

    private static void CauseCopyToolExecute(object sender, ViewCommandExecutedEventArgs<InputExclusionCauseModule> e)
    {
      e.EntityView.CauseCopyToolExecute();
    }

    private void CauseCopyToolExecute()
    {
      // Pending changes are saved first, and the tool does not start if that save fails.
      if (!Manager.SaveExecutedDefault(this))
        return;

      CauseCopyToolModule = new CauseCopyToolModule(this);
      // The module is dropped when Start fails, so IsCauseCopying stays false.
      if (!CauseCopyToolModule.Start())
        CauseCopyToolModule = null;
    }

    public ViewCommand CauseCopyToolCommand => GetValue(CauseCopyToolCommandProperty);

    public override void ValidateTool()
    {
      if (IsCauseCopying)
      {
        // After the copy is validated, the module is released before the active sheet is
        // refreshed.
        CauseCopyToolModule.Validate();
        CauseCopyToolModule = null;
        RefreshData(null, new List<LookupSheet>() { LookupActiveSheet }, true, false, true);
      }
      else
        base.ValidateTool();
    }

    public override void CancelTool(bool askConfirmation)
    {
      if (IsCauseCopying)
      {
        // This branch cancels the copy without confirmation and ignores askConfirmation.
        CauseCopyToolModule.Cancel();
        CauseCopyToolModule = null;
      }
      else
        base.CancelTool(askConfirmation);
    }

    public override bool CanValidateTool()
    {
      if (IsCauseCopying)
        return CauseCopyToolModule.CanValidate();
      else
        return base.CanValidateTool();
    }

    public override LookupUnit SurfaceLookupUnit
    {
      get
      {
        // While UnitSettings is null this returns null and retries on the next read. First throws
        // if no entry exists for the plot kind.
        if (_surfaceLookupUnit == null && UnitSettings != null)
        {
          var plotKindId = Convert.ToInt32(PlotKindSurfaceUnitType.Plot.StringValueOf(), System.Globalization.CultureInfo.InvariantCulture);
          var unitId = UnitSettings.PlotKindSurfaceUnitCollection.First(item => item.PlotKindId == plotKindId).UnitId; // Unité de surface d'une parcelle

          _surfaceLookupUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(unitId);
        }

        return _surfaceLookupUnit;
      }
    }

    public override string TitleAddId => "Core.Map.Spreading.ExclusionCause.TitleAdd";

    public override string TitleModificationId
    {
      get
      {
        // The domain-specific title is used only when the active sheet's link level is Domain.
        if (LookupActiveSheet.RightLinkLevel != RightLinkLevel.Domain)
          return "ReferenceResources.PV.Sheet_Domain.ExclusionCause";
        else
          return "ReferenceResources.PV.Sheet_Domain.DomainExclusionCause";
      }
    }

    public override string ComputeTitleMapToolsSideBar()
    {
      // While copying, the sidebar shows the cause-copy title instead of the base title.
      if (IsCauseCopying)
        return ApplicationResources.Instance.GetString("Core.Map.SideBar.SideBar.CauseCopy");
      else
        return base.ComputeTitleMapToolsSideBar();
    }
  }
}
