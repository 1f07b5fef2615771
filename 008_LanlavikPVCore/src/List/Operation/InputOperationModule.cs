/*
 * Drives an editable list of operations: it loads them through the input operation service,
 * preloads the lookup data providers with every id those operations reference, and writes added,
 * modified, deleted or reordered rows back. Right-type properties work out per-field access from
 * function rights, the customer kind and the current row's operation kind. DependOn attributes tie
 * their refresh to the current row and to selection changes. The constructor wires save, delete,
 * command-preview, default-value, lookup-initialize and footer-notifier handlers, which share
 * _filter, _supportKinds and _lastOperationKindId. Two view commands open multi-select lookups for
 * equipments and farm labors and reconcile the choice with the row's child lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Common.Action.Support;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Common.List.Motivation;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.Economic;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.List.Burrying;
using Lanlavik.PV.Core.List.Motivation;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.List.Operation.Cuaderno;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.List.Operation
{
  /// <summary>
  /// List module over Operation entities shown as OperationView rows; its IUpAndDownArrowModule
  /// members are Validate, Save and Refresh below.
  /// </summary>
  public class InputOperationModule : PVModule<Common.List.Operation.Operation, InputOperation.OperationView>, IUpAndDownArrowModule
  {
    /// <summary>
    /// Backing store shared by both Filter and DefaultFilter, so setting either property changes
    /// the other. LoadData assigns it, and the equipment notifier and the modal lookup initializers
    /// fill it from PVContextManager.DefaultFilterSettings when it is still null.
    /// </summary>
    private DefaultFilterSettings _filter;

    /// <summary>
    /// Static registration of the equipment lookup command; each module instance reads its own
    /// command through GetValue, and execution is routed to
    /// ShowEquipmentLookupCommandProperty_Execute with the module as e.EntityView.
    /// </summary>
    public static readonly ViewCommandProperty<InputOperationModule> ShowEquipmentLookupCommandProperty = new ViewCommandProperty<InputOperationModule>("ShowEquipmentLookupCommand", ShowEquipmentLookupCommandProperty_Execute);

    public ViewCommand ShowEquipmentLookupCommand
    {
      get { return GetValue(ShowEquipmentLookupCommandProperty); }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    [SuppressMessage("Microsoft.Maintainability ", "CA1502:AvoidExcessiveComplexity", Justification = "Reviewed. Suppression is OK here.")]
    private static void ShowEquipmentLookupCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputOperationModule> e)
    {
      LookupHelper lookupHelper;

      if (e.EntityView.CurrentItems != null && e.EntityView.CurrentItems.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.OperationEquipments != null)
      {
        foreach (InputOperation.OperationEquipmentView itemView in e.EntityView.CurrentItems.CurrentItem.OperationEquipments)
        {
          // Any equipment row with an error-level violation aborts the command, so the lookup
          // never opens while a child row is invalid.
          if (itemView.HasPropertiesViolation(BusinessViolationLevel.Error))
          {
            return;
          }
        }

        if (e.EntityView.CurrentItems.CurrentItem.OperationEquipments.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.OperationEquipments.CurrentItem.IsAdding)
        {
          // A row still being added with no id is a blank placeholder; cancelling it keeps it out
          // of the id snapshot and out of the reconciliation.
          if (GuidHelper.IsNullOrEmpty(e.EntityView.CurrentItems.CurrentItem.OperationEquipments.CurrentItem.Id))
          {
            e.EntityView.CurrentItems.CurrentItem.OperationEquipments.CurrentItem.CancelEdit();
          }
          else if (!e.EntityView.CurrentItems.CurrentItem.OperationEquipments.CurrentItem.Validate(CultureInfo.CurrentCulture))
          {
            return;
          }
        }

        // Snapshot of the ids before the lookup opens, skipping null or empty ids; ToList freezes
        // it so the later comparison uses the state at opening time.
        List<Guid> previousOperationEquipments = e.EntityView.CurrentItems.CurrentItem.OperationEquipments.Where(operationEquipment => !GuidHelper.IsNullOrEmpty(operationEquipment.Id)).Select(operationEquipment => operationEquipment.Id).ToList();

        lookupHelper = LookupHelper.CreateHelper(e.EntityView);
        lookupHelper.KindId = "EquipmentModalLookupKind";
        lookupHelper.IsMultiSelection = true;
        // Preselects the current ids in the lookup so that deselecting one means removing that
        // row.
        lookupHelper.SelectedKeys = previousOperationEquipments;

        // Attaches the equipment overload of InputOperationModule_Initialize, chosen by the
        // event's filter type, which sets the preselected keys, farm groups and the
        // physical-resource kind filter.
        LookupEquipmentModule.LookupEvents[lookupHelper].Initialize += e.EntityView.InputOperationModule_Initialize;

        lookupHelper.Show();

        // SequenceEqual is order-sensitive, so the same ids returned in another order also enter
        // this block; in that case Except yields nothing to add and nothing to remove, and the
        // rows stay unchanged.
        if (lookupHelper.SelectedKeys != null && previousOperationEquipments.SequenceEqual(lookupHelper.SelectedKeys.Cast<Guid>()) == false)
        {
          // Except returns distinct ids not in the snapshot, so each newly chosen equipment gets
          // exactly one row.
          foreach (Guid guid in lookupHelper.SelectedKeys.Cast<Guid>().Except(previousOperationEquipments))
          {
            // Add makes the new row current, which is why the next line sets the id through
            // CurrentItem.
            e.EntityView.CurrentItems.CurrentItem.OperationEquipments.Add();
            e.EntityView.CurrentItems.CurrentItem.OperationEquipments.CurrentItem.Id = guid;
          }

          if (e.EntityView.CurrentItems.CurrentItem.OperationEquipments.CurrentItem != null)
          {
            // Ends the edit of the row that is current after the loop, which is the last row added
            // when there were additions.
            e.EntityView.CurrentItems.CurrentItem.OperationEquipments.CurrentItem.EndEdit();
          }

          // The rows to drop are those whose id was in the snapshot but is no longer selected;
          // ToList materializes them before Remove, so the collection is not changed while it is
          // being enumerated.
          foreach (InputOperation.OperationEquipmentView itemToRemove in e.EntityView.CurrentItems.CurrentItem.OperationEquipments.Where(operationEquipment => previousOperationEquipments.Except(lookupHelper.SelectedKeys.Cast<Guid>()).Contains(operationEquipment.Id)).ToList())
          {
            e.EntityView.CurrentItems.CurrentItem.OperationEquipments.Remove(itemToRemove);
          }
        }
      }
    }

    public ViewCommand ShowFarmLaborLookupCommand
    {
      get { return GetValue(ShowFarmLaborLookupCommandProperty); }
    }

    /// <summary>
    /// Static registration of the farm labor lookup command, routed to
    /// ShowFarmLaborLookupCommandProperty_Execute.
    /// </summary>
    public static readonly ViewCommandProperty<InputOperationModule> ShowFarmLaborLookupCommandProperty = new ViewCommandProperty<InputOperationModule>("ShowFarmLaborLookupCommand", ShowFarmLaborLookupCommandProperty_Execute);

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private static void ShowFarmLaborLookupCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputOperationModule> e)
    {
      LookupHelper lookupHelper;

      if (e.EntityView.CurrentItems != null && e.EntityView.CurrentItems.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.OperationThirds != null)
      {
        foreach (InputOperation.OperationThirdView itemView in e.EntityView.CurrentItems.CurrentItem.OperationThirds)
        {
          if (itemView.HasPropertiesViolation(BusinessViolationLevel.Error))
          {
            return;
          }
        }

        if (e.EntityView.CurrentItems.CurrentItem.OperationThirds.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.OperationThirds.CurrentItem.IsAdding)
        {
          if (GuidHelper.IsNullOrEmpty(e.EntityView.CurrentItems.CurrentItem.OperationThirds.CurrentItem.Id))
          {
            e.EntityView.CurrentItems.CurrentItem.OperationThirds.CurrentItem.CancelEdit();
          }
          else if (!e.EntityView.CurrentItems.CurrentItem.OperationThirds.CurrentItem.Validate(CultureInfo.CurrentCulture))
          {
            return;
          }
        }

        // Snapshot of non-empty third ids taken before the lookup opens; the additions and
        // removals below are computed against it.
        List<Guid> previousOperationThirds = e.EntityView.CurrentItems.CurrentItem.OperationThirds.Where(operationThird => !GuidHelper.IsNullOrEmpty(operationThird.Id)).Select(operationThird => operationThird.Id).ToList();

        lookupHelper = LookupHelper.CreateHelper(e.EntityView);
        lookupHelper.KindId = "FarmLaborModalLookupKind";
        lookupHelper.IsMultiSelection = true;
        lookupHelper.SelectedKeys = previousOperationThirds;

        // Attaches the third overload of InputOperationModule_Initialize, which restricts the
        // lookup to the Role category and to a single farm group when one can be found.
        LookupThirdModule.LookupEvents[lookupHelper].Initialize += e.EntityView.InputOperationModule_Initialize;

        lookupHelper.Show();

        if (lookupHelper.SelectedKeys != null && previousOperationThirds.SequenceEqual((List<Guid>)lookupHelper.SelectedKeys) == false)
        {
          foreach (Guid guid in lookupHelper.SelectedKeys.Cast<Guid>().Except(previousOperationThirds))
          {
            e.EntityView.CurrentItems.CurrentItem.OperationThirds.Add();
            e.EntityView.CurrentItems.CurrentItem.OperationThirds.CurrentItem.Id = guid;
          }

          if (e.EntityView.CurrentItems.CurrentItem.OperationThirds.CurrentItem != null)
          {
            e.EntityView.CurrentItems.CurrentItem.OperationThirds.CurrentItem.EndEdit();
          }

          // As for equipments, the rows to remove are materialized first and are exactly those
          // whose id was dropped from the selection.
          foreach (InputOperation.OperationThirdView itemToRemove in e.EntityView.CurrentItems.CurrentItem.OperationThirds.Where(operationThird => previousOperationThirds.Except(lookupHelper.SelectedKeys.Cast<Guid>()).Contains(operationThird.Id)).ToList())
          {
            e.EntityView.CurrentItems.CurrentItem.OperationThirds.Remove(itemToRemove);
          }
        }
      }
    }

    /// <summary>
    /// Written by the PMGandDensityUnitRightType getter on every read; it holds no state between
    /// reads.
    /// </summary>
    private RightType _pMGandDensityUnitRightType;

    private NavigatorButtons _navigatorActions;

    /// <summary>
    /// The PMG and density unit fields are editable only when function "101" has Modification
    /// rights and the current row has DisplayPMG equal to 1. Any other DisplayPMG value gives
    /// Consult, and no current row or no "101" modification right gives None. Example: with the
    /// right present and DisplayPMG 0, the result is Consult.
    /// </summary>
    [DependOn("CurrentItems.CurrentItem.DisplayPMG")]
    [DependOn("CurrentItems[AnyItems].IsSelected")]
    public RightType PMGandDensityUnitRightType 
    {
      get 
      {
        if (FunctionManager.Instance.GetFunction("101").RightType == RightType.Modification)
        {
          _pMGandDensityUnitRightType = RightType.Modification;

          if (CurrentItems.CurrentItem != null)
          {
            if (CurrentItems.CurrentItem.DisplayPMG == 1)
            {
              _pMGandDensityUnitRightType = RightType.Modification;
            }
            else
            {
              _pMGandDensityUnitRightType = RightType.Consult;
            }
          }
          else
          {
            _pMGandDensityUnitRightType = RightType.None;
          }
        }
        else
        {
          _pMGandDensityUnitRightType = RightType.None;
        }

        return _pMGandDensityUnitRightType;
      }
    }

    /// <summary>
    /// Starts at Modification, but the getter recomputes it on every read.
    /// </summary>
    private RightType _navigatorRightType = RightType.Modification;

    /// <summary>
    /// None when more than one row is selected or function "33" is in consultation, otherwise
    /// Modification. IsSelectedProperty_Changed raises a change for this property because the
    /// selection count feeds it.
    /// </summary>
    public RightType NavigatorRightType
    {
      get
      {
        if (CurrentItems.SelectedItems.Count > 1 || FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, "33"))
        {
          _navigatorRightType = RightType.None;
        }
        else
        {
          _navigatorRightType = RightType.Modification;
        }

        return _navigatorRightType;
      }
    }

    private RightType _equipmentsOverrideRightType;

    private RightType _farmLaborsOverrideRightType;

    private RightType _operationsOverrideRightType;

    /// <summary>
    /// Same storage as DefaultFilter; the lookup initializers and the equipment notifier read it to
    /// scope farm groups and farms.
    /// </summary>
    public DefaultFilterSettings Filter
    {
      get
      {
        return _filter;
      }
      set
      {
        _filter = value;
      }
    }

    /// <summary>
    /// Starts at Modification. An external organisme holding any right on function "81" drops to
    /// Consult. The last check then overrides either result with None when all seven supply
    /// functions "42", "41", "45", "43", "44", "111" and "112" have no rights. Example: an external
    /// user with "81" but none of the seven gets None, not Consult.
    /// </summary>
    public static RightType SupplyKindsOverrideRightType
    {
      get
      {
        RightType rightType = RightType.Modification;

        if (FunctionManagerClientHelper.IsExternalOrganisme(FunctionManager.Instance) && FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "81") == false)
        {
          rightType = RightType.Consult;
        }

        if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "42") && FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "41") &&
          FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "45") && FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "43") && FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "44") &&
          FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "111") && FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "112"))
        {
          rightType = RightType.None;
        }

        return rightType;
      }
    }

    /// <summary>
    /// Checks run in order of precedence: the LinkedConcept256 operation kind gives None; a
    /// "C_Reversed_13" function without Modification gives None; an external organisme gets Consult
    /// if it holds "264", else the right of "C_LinkedConcept_30"; a Matiere customer gets None;
    /// anyone else gets the right of "C_LinkedConcept_30". InitializeLookups loads equipment labels
    /// only when the result carries the Consult bit.
    /// </summary>
    [DependOn("CurrentItems.CurrentItem.OperationKindId")]
    [DependOn("CurrentItems[AnyItems].IsSelected")]
    public RightType EquipmentsOverrideRightType
    {
      get
      {
        // Null-conditional access yields null when there is no list or no current row; null never
        // equals an int, so that case is not treated as LinkedConcept256.
        int? operationKindId = CurrentItems?.CurrentItem?.OperationKindId;
        // The enum member's string value is parsed as an invariant-culture integer to compare it
        // with the numeric OperationKindId.
        bool isLinkedConcept256 = operationKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(OperationKinds.LinkedConcept256), CultureInfo.InvariantCulture);

        if (isLinkedConcept256)
        {
          _equipmentsOverrideRightType = RightType.None;
        }
        else if (FunctionManager.Instance.GetFunction("C_Reversed_13") is not null && FunctionManager.Instance.GetFunction("C_Reversed_13").RightType != RightType.Modification)
        {
          _equipmentsOverrideRightType = RightType.None;
        }
        else if (FunctionManagerClientHelper.IsExternalOrganisme(FunctionManager.Instance))
        {
          if (FunctionManager.Instance.ContainFunction("264"))
          {
            _equipmentsOverrideRightType = RightType.Consult;
          }
          else
          {
            _equipmentsOverrideRightType = FunctionManager.Instance.GetFunction("C_LinkedConcept_30").RightType;
          }
        }
        else if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Matiere)
        {
          _equipmentsOverrideRightType = RightType.None;
        }
        else
        {
          _equipmentsOverrideRightType = FunctionManager.Instance.GetFunction("C_LinkedConcept_30").RightType;
        }

        return _equipmentsOverrideRightType;
      }
    }

    /// <summary>
    /// Same precedence as EquipmentsOverrideRightType but without the operation-kind check, using
    /// function "C_LinkedConcept_21". It carries no DependOn attributes, so it is not refreshed on
    /// row or selection changes through them.
    /// </summary>
    public RightType FarmLaborsOverrideRightType
    {
      get
      {
        if (FunctionManager.Instance.GetFunction("C_Reversed_13") is not null && FunctionManager.Instance.GetFunction("C_Reversed_13").RightType != RightType.Modification)
        {
          _farmLaborsOverrideRightType = RightType.None;
        }
        else if (FunctionManagerClientHelper.IsExternalOrganisme(FunctionManager.Instance))
        {
          if (FunctionManager.Instance.ContainFunction("264"))
          {
            _farmLaborsOverrideRightType = RightType.Consult;
          }
          else
          {
            _farmLaborsOverrideRightType = FunctionManager.Instance.GetFunction("C_LinkedConcept_21").RightType;
          }
        }
        else if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Matiere)
        {
          _farmLaborsOverrideRightType = RightType.None;
        }
        else
        {
          _farmLaborsOverrideRightType = FunctionManager.Instance.GetFunction("C_LinkedConcept_21").RightType;
        }

        return _farmLaborsOverrideRightType;
      }
    }

    /// <summary>
    /// For an external organisme this is Consult when function "81" has any right and None
    /// otherwise; other users get the right of function "33" unchanged.
    /// </summary>
    public RightType OperationsOverrideRightType
    {
      get
      {
        if (FunctionManagerClientHelper.IsExternalOrganisme(FunctionManager.Instance))
        {
          if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "81") == false)
          {
            _operationsOverrideRightType = RightType.Consult;
          }
          else
          {
            _operationsOverrideRightType = RightType.None;
          }
        }
        else
        {
          _operationsOverrideRightType = FunctionManager.Instance.GetFunction("33").RightType;
        }        
        
        return _operationsOverrideRightType;
      }
    }

    /// <summary>
    /// Maintenance fields are hidden (None) for the LinkedConcept256 operation kind and editable
    /// for every other kind, including when there is no current row.
    /// </summary>
    [DependOn("CurrentItems.CurrentItem.OperationKindId")]
    [DependOn("CurrentItems[AnyItems].IsSelected")]
    public RightType EquipmentMaintenanceOverrideRightType
    {
      get
      {
        int? operationKindId = CurrentItems?.CurrentItem?.OperationKindId;
        bool isLinkedConcept256 = operationKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(OperationKinds.LinkedConcept256), CultureInfo.InvariantCulture);

        if (isLinkedConcept256)
        {
          return RightType.None;
        }

        return RightType.Modification;
      }
    }

    /// <summary>
    /// The inverse of EquipmentMaintenanceOverrideRightType: the depreciable flag is editable only
    /// for the LinkedConcept256 kind and hidden otherwise.
    /// </summary>
    [DependOn("CurrentItems.CurrentItem.OperationKindId")]
    [DependOn("CurrentItems[AnyItems].IsSelected")]
    public RightType IsDepreciableRightType
    {
      get
      {
        int? operationKindId = CurrentItems?.CurrentItem?.OperationKindId;
        bool isLinkedConcept256 = operationKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(OperationKinds.LinkedConcept256), CultureInfo.InvariantCulture);

        if (isLinkedConcept256)
        {
          return RightType.Modification;
        }

        return RightType.None;
      }
    }

    /// <summary>
    /// Resolves the row's national operation from the lookup provider only when NationalId holds a
    /// non-empty Guid, then leaves the decision to OperationRule.IsSiexIrrigationRightType. That
    /// call gets whether function "303" has any right and a national operation that may be null.
    /// </summary>
    [DependOn("CurrentItems.CurrentItem.NationalId")]
    [DependOn("CurrentItems[AnyItems].IsSelected")]
    public RightType IsSiexIrrigationRightType
    {
      get
      {
        LookupOperation nationalOperation = null;

        // The type pattern fails for a null Nullable<Guid>, so a missing NationalId skips the
        // provider call and passes null on.
        if (CurrentItems?.CurrentItem?.NationalId is Guid nationalId && GuidHelper.IsNullOrEmpty(nationalId) is false)
        {
          nationalOperation = InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description).GetEntity(nationalId);
        }

        bool isSiexIrrigationFunctionEnabled = FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "303") is false;
        RightType result = OperationRule.IsSiexIrrigationRightType(isSiexIrrigationFunctionEnabled, nationalOperation);
        
        return result;
      }
    }

    /// <summary>
    /// Same lookup of the national operation as IsSiexIrrigationRightType;
    /// OperationRule.DrenchVolumeRightType alone decides the right, and no function right is
    /// involved.
    /// </summary>
    [DependOn("CurrentItems.CurrentItem.NationalId")]
    [DependOn("CurrentItems[AnyItems].IsSelected")]
    public RightType DrenchVolumeCheckBoxRightType
    {
      get
      {
        LookupOperation nationalOperation = null;

        if (CurrentItems?.CurrentItem?.NationalId is Guid id && GuidHelper.IsNullOrEmpty(id) is false)
        {
          nationalOperation = InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description).GetEntity(id);
        }

        return OperationRule.DrenchVolumeRightType(nationalOperation);
      }
    }

    /// <summary>
    /// An external organisme with any right on function "81" gets one button combination; every
    /// other case, internal users included, gets the other. Both combinations are kept as integer
    /// literals cast to NavigatorButtons.
    /// </summary>
    public NavigatorButtons NavigatorActions
    {
      get
      {
        if (FunctionManagerClientHelper.IsExternalOrganisme(FunctionManager.Instance))
        {
          if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "81") == false)
          {
            _navigatorActions = (NavigatorButtons)1344;
          }
          else
          {
            _navigatorActions = (NavigatorButtons)1520;
          }
        }
        else
        {
          _navigatorActions = (NavigatorButtons)1520;
        }

        return _navigatorActions;
      }
    }

    /// <summary>
    /// Read from SettingsManager on each access and not cached; InitializeLookupSurface reads
    /// several flags from it per call.
    /// </summary>
    public static PlotSettings PlotSettings
    {
      get { return SettingsManager.GetSettings<PlotSettings>(); }
    }

    /// <summary>
    /// Overrides the base default filter with the same _filter field, so base-class code and Filter
    /// see one value.
    /// </summary>
    public override DefaultFilterSettings DefaultFilter
    {
      get
      {
        return _filter;
      }
      set
      {
        _filter = value;
      }
    }

    /// <summary>
    /// Cache for PlotUnit; LoadData resets it to null so the next read looks the unit up again.
    /// </summary>
    private LookupUnit _plotUnit;

    public LookupUnit PlotUnit
    {
      get
      {
        if (_plotUnit == null)
        {
          // Picks the unit configured for the hectare plot-kind surface type; First throws if
          // UnitSettings has no matching entry. The unit is then read from the application unit
          // provider by id.
          Guid unitId = UnitSettings.PlotKindSurfaceUnitCollection.First(unit => unit.PlotKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(PlotKindSurfaceUnitType.PlotKindSurfaceUnitType_Ha), CultureInfo.InvariantCulture)).UnitId;
          _plotUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(unitId);
        }

        return _plotUnit;
      }
    }

    /// <summary>
    /// Cache for DrenchVolumeUnitSymbol, rebuilt only while null; LoadData clears it, and until
    /// then later reads return the cached symbol.
    /// </summary>
    private string _drenchVolumeUnitSymbol;
    [DependOn("UnitSettings.SprayVolumeUnitId")]
    public string DrenchVolumeUnitSymbol
    {
      get
      {
        if (_drenchVolumeUnitSymbol == null)
        {
          // The drench volume unit is the configured spray volume unit; its symbol is taken from
          // the application unit provider entry.
          Guid drenchVolumeUnitId = UnitSettings.SprayVolumeUnitId;
          LookupUnit lookupUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(drenchVolumeUnitId);
          _drenchVolumeUnitSymbol = lookupUnit.Symbol;
        }
        return _drenchVolumeUnitSymbol;
      }
    }

    /// <summary>
    /// Formats a resource string with the plot unit symbol, so reading this triggers the lazy
    /// PlotUnit lookup on first use.
    /// </summary>
    [DependOn("PlotUnit.Symbol")]
    public string DrenchVolumeByPlotUnit
    {
      get
      {
        string drenchVolumeString = ApplicationResources.Instance.GetString("Core.List.Operation.InputOperationForm.DrenchVolumeInput", PlotUnit.Symbol);
        return drenchVolumeString;
      }
    }

    /// <summary>
    /// The base options select per-item save mode and a stable validation scope. Handlers are then
    /// attached to this module's manager and item list, and to type-level events of the view and
    /// the lookup modules that fire for every OperationView, OperationEquipmentView,
    /// OperationThirdView or OperationSupplyKindView.
    /// </summary>
    public InputOperationModule()
      : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
    {
      Manager.SaveExecuted += Manager_SaveExecuted;
      Manager.PreviewCommandCanExecute += Manager_PreviewCommandCanExecute;
      CurrentItemsProperty.DeleteRequestMessage += new EventHandler<DeleteRequestMessageEventArgs<InputOperation.OperationView>>(CurrentItemsProperty_DeleteRequestMessage);
      CurrentItemsProperty.DeleteItems += CurrentItemsProperty_DeleteItems;

      // New rows get their defaults from OperationViewInstance_SetDefaultValues, which depends on
      // _lastOperationKindId and the current highest Order.
      InputOperation.OperationView.OperationViewInstance.SetDefaultValues += OperationViewInstance_SetDefaultValues;

      InputOperation.OperationView.IsSelectedProperty.Changed += IsSelectedProperty_Changed;
      // Each lookup event set is keyed by the view property that hosts the lookup, so each
      // initializer only shapes the filter of that one field.
      LookupSurfaceModule.LookupEvents[InputOperation.OperationView.SurfaceKindIdProperty].Initialize += InitializeLookupSurface;
      LookupEquipmentModule.LookupEvents[InputOperation.OperationEquipmentView.IdProperty].Initialize += InitializeLookupEquipment;
      LookupThirdModule.LookupEvents[InputOperation.OperationThirdView.IdProperty].Initialize += InitializeLookupThird;
      LookupSupplyKindModule.LookupEvents[InputOperation.OperationSupplyKindView.IdProperty].Initialize += InitializeLookupSupplyKind;
      LookupOperationModule.LookupEvents[InputOperation.OperationView.NationalIdProperty].Initialize += InitializeLookupOperation;
      LookupBurryingDelayModule.LookupEvents[InputOperation.OperationView.BurryingDelayIdProperty].Initialize += InitializeLookupBurryingDelay;
      LookupBurryingModeModule.LookupEvents[InputOperation.OperationView.BurryingModeIdProperty].Initialize += InitializeLookupBurryingMode;
      LookupMotivationModule.LookupEvents[InputOperation.OperationView.MotivationIdProperty].Initialize += InitializeLookupMotivation;
      // The referential lookup on Name reuses InitializeLookupOperation, so it gets the same
      // support kind, rights and filter-enable settings as the NationalId lookup.
      LookupOperationReferentialModule.LookupEvents[InputOperation.OperationView.NameProperty].Initialize += InitializeLookupOperation;
      LookupUnitModule.LookupEvents[InputOperation.OperationView.PMGandDensityUnitIdProperty].Initialize += InitializeLookupUnit;
      LookupOperationKindModule.LookupEvents[InputOperation.OperationView.OperationKindIdProperty].Initialize += InitializeLookupOperationKind;

      InputOperation.OperationView.SurfaceKindIdProperty.Changed += SurfaceKindIdProperty_Changed;

      // Each footer notifier has its own args type, and the overloaded
      // InputOperationModule_Notified handler matching that type is picked for the subscription.
      InstanceFor<UINotifier<BurryingModeFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.BurryingModeFooterNotifierDescription).Notified += InputOperationModule_Notified;
      InstanceFor<UINotifier<BurryingDelayFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.BurryingDelayFooterNotifierDescription).Notified += InputOperationModule_Notified;
      InstanceFor<UINotifier<MotivationFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.MotivationFooterNotifierDescription).Notified += InputOperationModule_Notified;
      InstanceFor<UINotifier<FarmLaborFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.FarmLaborFooterNotifierDescription).Notified += InputOperationModule_Notified;
      InstanceFor<UINotifier<EquipmentFooterNotifierEventArgs>>(EquipmentFooterNotifierDescriptions.EquipmentFooterNotifierDescription).Notified += InputOperationModule_Notified;

      // Sort changes decide whether rows may be moved up or down; see
      // CurrentItemsProperty_SortDescriptionsChanged.
      CurrentItemsProperty.SortDescriptionsChanged += new EventHandler<NotifyCollectionChangedEventArgs<InputOperation.OperationView>>(CurrentItemsProperty_SortDescriptionsChanged);
    }

    /// <summary>
    /// Handles only Append and Delete and leaves other commands untouched. On the equipment and
    /// third child lists both are always allowed. On the operation list an external organisme may
    /// use them only when function "81" has no right, and an internal user only when function "33"
    /// is neither None nor consultation.
    /// </summary>
    private void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
    {
      if (e.Command.Equals(UIListModuleManager.AppendCommand) || e.Command.Equals(UIListModuleManager.DeleteCommand))
      {
        if (e.Parameter is ListView<InputOperation.OperationEquipmentView> || e.Parameter is ListView<InputOperation.OperationThirdView>)
        {
          e.CanExecute = true;
        }
        else
        {
          if (FunctionManagerClientHelper.IsExternalOrganisme(FunctionManager.Instance))
          {
            if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "81") == false)
            {
              e.CanExecute = false;
            }
            else
            {
              e.CanExecute = true;
            }
          }
          else
          {
            e.CanExecute = FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "33") == false && FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, "33") == false;
          }
        }
      }
    }

    /// <summary>
    /// Rows are movable when the list is unsorted or sorted on Order alone in either direction,
    /// because up and down moves rewrite Order. Any other sort locks them. Example: sorting by
    /// Order and then by another column gives two descriptions, so every row gets IsMovable false.
    /// </summary>
    private void CurrentItemsProperty_SortDescriptionsChanged(object sender, NotifyCollectionChangedEventArgs<InputOperation.OperationView> e)
    {
      if (e.ListView.SortDescriptions == null || e.ListView.SortDescriptions.Count == 0)
      {
        foreach (InputOperation.OperationView operation in CurrentItems)
        {
          operation.Entity.IsMovable = true;
        }
      }
      else if (e.ListView.SortDescriptions != null && e.ListView.SortDescriptions.Count == 1 && (CurrentItems.SortDescriptions.Contains(new SortDescription("Order", ListSortDirection.Ascending)) || CurrentItems.SortDescriptions.Contains(new SortDescription("Order", ListSortDirection.Descending))))
      {
        foreach (InputOperation.OperationView operation in CurrentItems)
        {
          operation.Entity.IsMovable = true;
        }
      }
      else
      {
        foreach (InputOperation.OperationView operation in CurrentItems)
        {
          operation.Entity.IsMovable = false;
        }
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    bool IUpAndDownArrowModule.Validate()
    {
      return CurrentItems.CurrentItem.Validate(CultureInfo.CurrentCulture);
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    [SuppressMessage("Microsoft.Reliability ", "CA2000:Dispose objects before losing scope", Justification = "Reviewed. Suppression is OK here.")]
    public void Save(IUpAndDownArrowItem currenItem, IUpAndDownArrowItem switchItem)
    {
      BusinessResult businessResult;
      OperationCollection operations = new OperationCollection();
      OperationFilter operationFilter = new OperationFilter
      {
        DefaultFilterSettings = PVContextManager.DefaultFilterSettings
      };

      operations.Add(currenItem as Common.List.Operation.Operation);
      operations.Add(switchItem as Common.List.Operation.Operation);

      ServiceProviderHelper<IInputOperationService>.Instance.UpdateOperations(operationFilter, operations, out businessResult);

      if (businessResult.HasViolations())
      {
        ThrowBusinessResult(businessResult);
      }
    }

    /// <summary>
    /// Re-reads the list view, for example after Save has changed the order of two rows.
    /// </summary>
    public void Refresh()
    {
      CurrentItems.Refresh();
    }

    /// <summary>
    /// Closes the gap left in Order by a delete. It starts at the lowest Order among the deleted
    /// items and renumbers every row in CurrentItems with an equal or higher Order consecutively
    /// from there. Example: if CurrentItems holds Orders 0, 2 and 4 after Orders 1 and 3 were
    /// deleted, the rows become 0, 1 and 2. An empty delete set keeps the start at 0 and renumbers
    /// everything.
    /// </summary>
    private void CurrentItemsProperty_DeleteItems(object sender, DeleteItemsEventArgs<InputOperation.OperationView> e)
    {
      int order = 0;
      InputOperation.OperationView operationToDelete = e.DeleteItems.OrderBy(item => item.Order).FirstOrDefault();

      if (operationToDelete != null)
      {
        order = operationToDelete.Order;
      }

      // Sorting before the filter keeps the renumbering in the previous display order, so relative
      // positions survive.
      List<InputOperation.OperationView> operationsToUpdate = CurrentItems.OrderBy(item => item.Order).ToList().Where(item => item.Order >= order).ToList();
      OperationCollection entitiesToUpdate = new OperationCollection();

      foreach (InputOperation.OperationView operation in operationsToUpdate)
      {
        // The BeginEdit and EndEdit pair makes the Order change go through the view's edit cycle
        // before the entity is queued for the single UpdateOperations call below.
        operation.BeginEdit();
        operation.Order = order;
        operation.EndEdit();
        entitiesToUpdate.Add(operation.Entity);
        order++;
      }

      if (entitiesToUpdate.Count > 0)
      {
        OperationFilter filter = new OperationFilter
        {
          DefaultFilterSettings = PVContextManager.DefaultFilterSettings
        };

        ServiceProviderHelper<IInputOperationService>.Instance.UpdateOperations(filter, entitiesToUpdate, out BusinessResult updateResult);
      }
    }

    /// <summary>
    /// Footer notifier for motivations: the Before level always allows the action, the callback
    /// level adds the newly created motivation to the current row, and the After level does
    /// nothing.
    /// </summary>
    private void InputOperationModule_Notified(object sender, MotivationFooterNotifierEventArgs e)
    {
      if (e != null && e.NotifierLevel != FooterNotifierLevel.None)
      {
        switch (e.NotifierLevel)
        {
          case FooterNotifierLevel.AfterCallbackNotified:
            // After notification
            break;
          case FooterNotifierLevel.BeforeCallbackNotified:
            // Before notification
            e.CanExecute = true;
            break;
          case FooterNotifierLevel.NotifierCallback:
            // Notification
            AddMotivation(e.AddedEntityId);
            break;
        }
      }
    }

    /// <summary>
    /// Footer notifier for burying delays, with the same levels; the callback level calls
    /// AddBurryingDelay with the new entity id.
    /// </summary>
    private void InputOperationModule_Notified(object sender, BurryingDelayFooterNotifierEventArgs e)
    {
      if (e != null && e.NotifierLevel != FooterNotifierLevel.None)
      {
        switch (e.NotifierLevel)
        {
          case FooterNotifierLevel.AfterCallbackNotified:
            // After notification
            break;
          case FooterNotifierLevel.BeforeCallbackNotified:
            // Before notification
            e.CanExecute = true;
            break;
          case FooterNotifierLevel.NotifierCallback:
            // Notification
            AddBurryingDelay(e.AddedEntityId);
            break;
        }
      }
    }

    /// <summary>
    /// Footer notifier for burying modes, with the same levels; the callback level calls
    /// AddBurryingMode with the new entity id.
    /// </summary>
    private void InputOperationModule_Notified(object sender, BurryingModeFooterNotifierEventArgs e)
    {
      if (e != null && e.NotifierLevel != FooterNotifierLevel.None)
      {
        switch (e.NotifierLevel)
        {
          case FooterNotifierLevel.AfterCallbackNotified:
            // After notification
            break;
          case FooterNotifierLevel.BeforeCallbackNotified:
            // Before notification
            e.CanExecute = true;
            break;
          case FooterNotifierLevel.NotifierCallback:
            // Notification
            AddBurryingMode(e.AddedEntityId);
            break;
        }
      }
    }

    /// <summary>
    /// Footer notifier for farm labors. Besides the shared levels, the Preparation level unlocks
    /// both the farm group and the farm labor kinds in the footer.
    /// </summary>
    private void InputOperationModule_Notified(object sender, FarmLaborFooterNotifierEventArgs e)
    {
      if (e != null && e.NotifierLevel != FooterNotifierLevel.None)
      {
        switch (e.NotifierLevel)
        {
          case FooterNotifierLevel.AfterCallbackNotified:
            // After notification
            break;
          case FooterNotifierLevel.BeforeCallbackNotified:
            // Before notification
            e.CanExecute = true;
            break;
          case FooterNotifierLevel.NotifierCallback:
            // Notification
            AddFarmLabor(e.AddedEntityId);
            break;
          case FooterNotifierLevel.Preparation:
            e.LockFarmGroup = false;
            e.LockFarmLaborKinds = false;
            break;
        }
      }
    }
    /// <summary>
    /// Footer notifier for equipments. At Preparation it allows the action and hands the footer its
    /// own copy of the module filter plus the default farm group derived from that filter. The
    /// callback level adds the created equipment to the current row.
    /// </summary>
    private void InputOperationModule_Notified(object sender, EquipmentFooterNotifierEventArgs e)
    {
      if (e != null && e.NotifierLevel != FooterNotifierLevel.None)
      {
        switch (e.NotifierLevel)
        {
          case FooterNotifierLevel.AfterCallbackNotified:
            // After notification
            break;
          case FooterNotifierLevel.BeforeCallbackNotified:
            // Before notification
            e.CanExecute = true;
            break;
          case FooterNotifierLevel.Preparation:
            e.CanExecute = true;
            // A fresh DefaultFilterSettings filled through Copy gives the footer a separate
            // object, so changes it makes do not reach the module's Filter.
            e.DefaultFilter = new DefaultFilterSettings();

            // Falls back to the context default filter when LoadData has not set one yet, and
            // keeps it in the module for later lookups.
            if (Filter == null)
            {
              Filter = PVContextManager.DefaultFilterSettings;
            }

            e.DefaultFilter.Copy(Filter);
            e.CurrentFarmGroupId = DefaultFilterSettingsHelper.GetDefaultFarmGroupId(Filter);
            break;
          case FooterNotifierLevel.NotifierCallback:
            // Notification
            AddEquipment(e.AddedEntityId);
            break;
        }
      }
    }

    /// <summary>
    /// Attaches a newly created equipment to the current operation and refreshes its label. The
    /// entity collection is created when missing. Otherwise a current child row with an id is
    /// removed and a blank one is cancelled, and then the new equipment is added and made current.
    /// </summary>
    private void AddEquipment(Guid equipmentId)
    {
      if (CurrentItems.CurrentItem.Entity.OperationEquipments == null)
      {
        CurrentItems.CurrentItem.Entity.OperationEquipments = new OperationEquipmentCollection();
      }
      else if (CurrentItems.CurrentItem.OperationEquipments.CurrentItem != null)
      {
        if (GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.OperationEquipments.CurrentItem.Id) == false)
        {
          CurrentItems.CurrentItem.OperationEquipments.RemoveCurrentItem();
        }
        else
        {
          CurrentItems.CurrentItem.OperationEquipments.CurrentItem.CancelEdit();
        }
      }

      OperationEquipment equipment = new OperationEquipment
      {
        Id = equipmentId
      };

      CurrentItems.CurrentItem.OperationEquipments.AddEntity(equipment);

      // Looks up the added row by id to make it current; if no row matches, the last row becomes
      // current instead.
      InputOperation.OperationEquipmentView operationEquipmentToMove = CurrentItems.CurrentItem.OperationEquipments.Where(item => item.Id == equipment.Id).FirstOrDefault();

      if (operationEquipmentToMove != null)
      {
        CurrentItems.CurrentItem.OperationEquipments.MoveCurrentTo(operationEquipmentToMove);
      }
      else
      {
        CurrentItems.CurrentItem.OperationEquipments.MoveCurrentToLast();
      }

      if (CurrentItems.CurrentItem.OperationEquipments != null)
      {
        // Collects the id of every equipment on the entity, the new one included, so one provider
        // call loads labels for all of them.
        HashSet<Guid> equipmentIds = new HashSet<Guid>();

        foreach (OperationEquipment operationEquipment in CurrentItems.CurrentItem.Entity.OperationEquipments)
        {
          equipmentIds.Add(operationEquipment.Id);
        }

        if (equipmentIds.IsNotNullOrEmpty())
        {
          LookupEquipmentFilter lookupEquipmentFilter = new LookupEquipmentFilter
          {
            IdsToLoad = equipmentIds,
            LoadingLevel = LoadingLevel.KeyAndLabel,
            InputKind = InputKinds.Lookup
          };
          // Loads key and label only, in lookup input mode; any violation is thrown to the caller.
          InstanceFor<LookupEquipmentDataProvider>(LookupEquipmentDataProvider.Description).GetEntities(lookupEquipmentFilter, out BusinessResult result);
          ThrowBusinessResult(result);
        }
      }
    }

    /// <summary>
    /// Farm labor counterpart of AddEquipment on OperationThirds. Labels are loaded from the third
    /// provider restricted to the Role category.
    /// </summary>
    private void AddFarmLabor(Guid farmLaborId)
    {
      if (CurrentItems.CurrentItem.Entity.OperationThirds == null)
      {
        CurrentItems.CurrentItem.Entity.OperationThirds = new OperationThirdCollection();
      }
      else if (CurrentItems.CurrentItem.OperationThirds.CurrentItem != null)
      {
        if (GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.OperationThirds.CurrentItem.Id) == false)
        {
          CurrentItems.CurrentItem.OperationThirds.RemoveCurrentItem();
        }
        else
        {
          CurrentItems.CurrentItem.OperationThirds.CurrentItem.CancelEdit();
        }
      }

      OperationThird farmLabor = new OperationThird
      {
        Id = farmLaborId
      };

      CurrentItems.CurrentItem.OperationThirds.AddEntity(farmLabor);

      InputOperation.OperationThirdView operationThirdToMove = CurrentItems.CurrentItem.OperationThirds.Where(item => item.Id == farmLabor.Id).FirstOrDefault();

      if (operationThirdToMove != null)
      {
        CurrentItems.CurrentItem.OperationThirds.MoveCurrentTo(operationThirdToMove);
      }
      else
      {
        CurrentItems.CurrentItem.OperationThirds.MoveCurrentToLast();
      }

      if (CurrentItems.CurrentItem.OperationThirds != null)
      {
        HashSet<Guid> farmLaborIds = new HashSet<Guid>();

        foreach (OperationThird operationThird in CurrentItems.CurrentItem.Entity.OperationThirds)
        {
          farmLaborIds.Add(operationThird.Id);
        }

        if (farmLaborIds.IsNotNullOrEmpty())
        {
          LookupThirdFilter lookupThirdFilter = new LookupThirdFilter
          {
            IdsToLoad = farmLaborIds,
            LoadingLevel = LoadingLevel.KeyAndLabel,
            ThirdCategories = ThirdCategories.Role
          };
          InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description).GetEntities(lookupThirdFilter, out BusinessResult result);
          ThrowBusinessResult(result);
        }
      }
    }

    /// <summary>
    /// The rows' burying mode Ids are added alongside the new mode's Id; InitEntities then loads the provider
    /// with the resulting key set after Invalidate clears its cache.
    /// </summary>
    private void AddBurryingMode(Guid burryingModeId)
    {
      if (CurrentItems.CurrentItem != null)
      {
        // Seeding the set with the new id means it is never empty, so the IsNotNullOrEmpty check
        // below always passes here.
        HashSet<Guid> burryingModeIds = new HashSet<Guid>();
        burryingModeIds.Add(burryingModeId);

        // Ids from every row are included because Invalidate empties the context provider, and
        // rows not in the set would lose their labels.
        foreach (InputOperation.OperationView operation in CurrentItems)
        {
          AddNotNullableGuid(burryingModeIds, operation.BurryingModeId);
        }

        if (burryingModeIds.IsNotNullOrEmpty())
        {
          InstanceFor<LookupBurryingModeDataProvider>(LookupBurryingModeDataProvider.ContextDescription).Invalidate();
          LookupBurryingModeFilter filter = new LookupBurryingModeFilter
          {
            IdsToLoad = burryingModeIds,
            LoadingLevel = LoadingLevel.KeyAndLabel,
            DataKinds = DataKinds.User
          };
          InstanceFor<LookupBurryingModeDataProvider>(LookupBurryingModeDataProvider.ContextDescription).InitEntities(filter, out BusinessResult result);

          ThrowBusinessResult(result);
        }

        // The row enters edit mode before the id is assigned and is left in edit here.
        CurrentItems.CurrentItem.BeginEdit();
        CurrentItems.CurrentItem.BurryingModeId = burryingModeId;
      }
    }

    /// <summary>
    /// Adds a new row and remembers the caller's support kind for InitializeLookupOperation and
    /// InitializeLookupOperationKind. With null args the row is still added and the previous
    /// support kind is kept.
    /// </summary>
    public void AddOperation(OperationFooterNotifierEventArgs eventArgs)
    {
      CurrentItems.Add();

      if (eventArgs != null)
      {
        _supportKinds = eventArgs.SupportKinds;

        if (_supportKinds == SupportKinds.Preparation)
        {
          // Preparation rows are forced to the LinkedConcept256 kind, which makes
          // EquipmentsOverrideRightType and EquipmentMaintenanceOverrideRightType None and
          // IsDepreciableRightType Modification.
          CurrentItems.CurrentItem.OperationKindId = Convert.ToInt32(EnumHelperPV.StringValueOf(OperationKinds.LinkedConcept256), CultureInfo.InvariantCulture);
        }
      }
    }

    /// <summary>
    /// Same flow as AddBurryingMode for burying delays: reload the context provider with the new id
    /// plus every row's id, then assign the new id to the current row. Nothing happens without a
    /// current row.
    /// </summary>
    private void AddBurryingDelay(Guid burryingDelayId)
    {
      if (CurrentItems.CurrentItem != null)
      {
        HashSet<Guid> burryingDelayIds = new HashSet<Guid>();
        burryingDelayIds.Add(burryingDelayId);

        foreach (InputOperation.OperationView operation in CurrentItems)
        {
          AddNotNullableGuid(burryingDelayIds, operation.BurryingDelayId);
        }

        if (burryingDelayIds.IsNotNullOrEmpty())
        {
          InstanceFor<LookupBurryingDelayDataProvider>(LookupBurryingDelayDataProvider.ContextDescription).Invalidate();
          LookupBurryingDelayFilter filter = new LookupBurryingDelayFilter
          {
            IdsToLoad = burryingDelayIds,
            LoadingLevel = LoadingLevel.KeyAndLabel,
            DataKinds = DataKinds.User
          };
          InstanceFor<LookupBurryingDelayDataProvider>(LookupBurryingDelayDataProvider.ContextDescription).InitEntities(filter, out BusinessResult result);

          ThrowBusinessResult(result);
        }

        CurrentItems.CurrentItem.BeginEdit();
        CurrentItems.CurrentItem.BurryingDelayId = burryingDelayId;
      }
    }

    /// <summary>
    /// Same flow for motivations: the provider is invalidated and reloaded with user data for the
    /// new id and every row's motivation id, then the current row takes the new id.
    /// </summary>
    private void AddMotivation(Guid motivationId)
    {
      if (CurrentItems.CurrentItem != null)
      {
        HashSet<Guid> motivationIds = new HashSet<Guid>();
        motivationIds.Add(motivationId);

        foreach (InputOperation.OperationView operation in CurrentItems)
        {
          AddNotNullableGuid(motivationIds, operation.MotivationId);
        }

        if (motivationIds.IsNotNullOrEmpty())
        {
          InstanceFor<LookupMotivationDataProvider>(LookupMotivationDataProvider.ContextDescription).Invalidate();
          LookupMotivationFilter filter = new LookupMotivationFilter
          {
            IdsToLoad = motivationIds,
            LoadingLevel = LoadingLevel.KeyAndLabel,
            DataKinds = DataKinds.User
          };
          InstanceFor<LookupMotivationDataProvider>(LookupMotivationDataProvider.ContextDescription).InitEntities(filter, out BusinessResult result);

          ThrowBusinessResult(result);
        }

        CurrentItems.CurrentItem.BeginEdit();
        CurrentItems.CurrentItem.MotivationId = motivationId;
      }
    }

    /// <summary>
    /// Unit lookups are always limited to the operation-treatment usage kind. Typed search text
    /// switches to filter loading and returns early; entering edit loads the entity to edit; other
    /// triggers keep the default loading level.
    /// </summary>
    private void InitializeLookupUnit(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
    {
      e.Params.UnitUsageKinds = UnitUsageKinds.OperationTreatment;

      if (e.FilterParams != null)
      {
        e.Params.LoadingLevel = LoadingLevel.Filter;
        e.Params.FilterValue = e.FilterParams.Criteria.ToString();
        return;
      }

      if (e.CurrentTrigger == InitializeTrigger.EditingEntering)
      {
        e.Params.LoadingLevel = LoadingLevel.EntityToEdit;
      }
    }

    /// <summary>
    /// Restricts supply kinds to four categories. It then passes every supply kind id already on
    /// the current row and the id of its current supply kind row; the list is created only when the
    /// row has at least one supply kind.
    /// </summary>
    private void InitializeLookupSupplyKind(object sender, InitializeLookupModuleEventArgs<LookupSupplyKindFilter> e)
    {
      e.Params.SupplyCategories = SupplyCategories.Product | SupplyCategories.WaterElement | SupplyCategories.OrganicFertilizer | SupplyCategories.OtherProduct;

      if (e.FilterParams != null)
      {
        e.Params.LoadingLevel = LoadingLevel.Filter;
        e.Params.FilterValue = e.FilterParams.Criteria.ToString();
      }
      else if (e.CurrentTrigger == InitializeTrigger.EditingEntering)
      {
        e.Params.LoadingLevel = LoadingLevel.EntityToEdit;
      }

      if (CurrentItems != null && CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.OperationSupplyKinds != null && CurrentItems.CurrentItem.OperationSupplyKinds.Count > 0)
      {
        foreach (InputOperation.OperationSupplyKindView operationSupplyKindView in CurrentItems.CurrentItem.OperationSupplyKinds)
        {
          if (e.Params.AffectedSupplyKindIds == null)
          {
            e.Params.AffectedSupplyKindIds = new List<int>();
          }

          e.Params.AffectedSupplyKindIds.Add(operationSupplyKindView.Id);
        }
      }

      if (CurrentItems != null && CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.OperationSupplyKinds != null && CurrentItems.CurrentItem.OperationSupplyKinds.CurrentItem != null)
      {
        e.Params.CurrentSupplyKindId = CurrentItems.CurrentItem.OperationSupplyKinds.CurrentItem.Id;
      }
    }

    /// <summary>
    /// Set only by AddOperation; until then it holds the enum's default value, and both operation
    /// lookups send it to their filters.
    /// </summary>
    private SupportKinds _supportKinds;

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Reviewed. Suppression is OK here.")]
    private void InitializeLookupOperation(object sender, InitializeLookupModuleEventArgs<LookupOperationFilter> e)
    {
      e.Params.DataKinds = DataKinds.Application;
      e.Params.SupportKindId = (int)_supportKinds;

      if (e.FilterParams != null)
      {
        e.Params.LoadingLevel = LoadingLevel.Filter;
        e.Params.FilterValue = e.FilterParams.Criteria.ToString();
        e.Params.OperationKinds = OperationKinds.None;
        e.Params.OperationInfoLevels = OperationInfoLevels.OperationLabel;
      }
      else if (e.CurrentTrigger == InitializeTrigger.EditingEntering)
      {
        // Editing an entity
        e.Params.LoadingLevel = LoadingLevel.EntityToEdit;
        e.Params.OperationInfoLevels = OperationInfoLevels.OperationLabel;

        if (CurrentItems.CurrentItem.NationalId.HasValue)
        {
          e.Params.SelectedKeys = new HashSet<Guid>
            {
              CurrentItems.CurrentItem.NationalId.Value
            };
        }

        if (CurrentItems.CurrentItem.OperationKindId != 0)
        {
          // The numeric kind id is turned into its invariant string and parsed back into
          // OperationKinds by string value, the reverse of the StringValueOf and ToInt32
          // conversion used in the right-type properties.
          e.Params.OperationKinds = EnumHelperPV.EnumValueOf<OperationKinds>(CurrentItems.CurrentItem.OperationKindId.ToString(CultureInfo.InvariantCulture).Trim());
        }
      }

      if (CurrentItems != null && CurrentItems.CurrentItem != null)
      {
        e.Params.IsFilterEnable = PVLookupHelper.GetIsFilterEnable(CurrentItems.CurrentItem, CurrentItems.CurrentItem.NationalId);
      }

      e.Params.ApplyRights = true;
    }

    /// <summary>
    /// When searching, users with creation or add-from-referential rights on function "37" see user
    /// and application data and may create user data from the referential; others see user data
    /// only. Entering edit shows user data with the row's burying mode preselected when it is set.
    /// </summary>
    private void InitializeLookupBurryingMode(object sender, InitializeLookupModuleEventArgs<LookupBurryingModeFilter> e)
    {
      if (e.FilterParams != null)
      {
        e.Params.LoadingLevel = LoadingLevel.Filter;
        e.Params.FilterValue = e.FilterParams.Criteria.ToString();

        if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "37") || FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "37"))
        {
          e.Params.DataKinds = DataKinds.User | DataKinds.Application;
          e.Params.CanCreateUserDataFromReferential = true;
        }
        else
        {
          e.Params.DataKinds = DataKinds.User;
          e.Params.CanCreateUserDataFromReferential = false;
        }
      }
      else if (e.CurrentTrigger == InitializeTrigger.EditingEntering)
      {
        // Editing a new entity
        e.Params.LoadingLevel = LoadingLevel.EntityToEdit;
        e.Params.DataKinds = DataKinds.User;
        e.Params.SelectedKeys = new HashSet<Guid>();

        if (GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.BurryingModeId) == false)
        {
          e.Params.SelectedKeys.Add(CurrentItems.CurrentItem.BurryingModeId.Value);
        }
      }
    }

    /// <summary>
    /// Same rules as the burying mode lookup, also gated by function "37", applied to the burying
    /// delay field.
    /// </summary>
    private void InitializeLookupBurryingDelay(object sender, InitializeLookupModuleEventArgs<LookupBurryingDelayFilter> e)
    {
      if (e.FilterParams != null)
      {
        e.Params.LoadingLevel = LoadingLevel.Filter;
        e.Params.FilterValue = e.FilterParams.Criteria.ToString();

        if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "37") || FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "37"))
        {
          e.Params.DataKinds = DataKinds.User | DataKinds.Application;
          e.Params.CanCreateUserDataFromReferential = true;
        }
        else
        {
          e.Params.DataKinds = DataKinds.User;
          e.Params.CanCreateUserDataFromReferential = false;
        }
      }
      else if (e.CurrentTrigger == InitializeTrigger.EditingEntering)
      {
        // Editing a new entity
        e.Params.LoadingLevel = LoadingLevel.EntityToEdit;
        e.Params.DataKinds = DataKinds.User;
        e.Params.SelectedKeys = new HashSet<Guid>();

        if (GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.BurryingDelayId) == false)
        {
          e.Params.SelectedKeys.Add(CurrentItems.CurrentItem.BurryingDelayId.Value);
        }
      }
    }

    /// <summary>
    /// Same rules as the burying lookups, but gated by function "38" and applied to the motivation
    /// field.
    /// </summary>
    private void InitializeLookupMotivation(object sender, InitializeLookupModuleEventArgs<LookupMotivationFilter> e)
    {
      if (e.FilterParams != null)
      {
        e.Params.LoadingLevel = LoadingLevel.Filter;
        e.Params.FilterValue = e.FilterParams.Criteria.ToString();

        if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "38") || FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "38"))
        {
          e.Params.DataKinds = DataKinds.User | DataKinds.Application;
          e.Params.CanCreateUserDataFromReferential = true;
        }
        else
        {
          e.Params.DataKinds = DataKinds.User;
          e.Params.CanCreateUserDataFromReferential = false;
        }
      }
      else if (e.CurrentTrigger == InitializeTrigger.EditingEntering)
      {
        // Editing a new entity
        e.Params.LoadingLevel = LoadingLevel.EntityToEdit;
        e.Params.DataKinds = DataKinds.User;
        e.Params.SelectedKeys = new HashSet<Guid>();

        if (GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.MotivationId) == false)
        {
          e.Params.SelectedKeys.Add(CurrentItems.CurrentItem.MotivationId.Value);
        }
      }
    }

    /// <summary>
    /// Operation kinds are filtered by the solution's activity codes and by the support kind
    /// remembered from AddOperation.
    /// </summary>
    private void InitializeLookupOperationKind(object sender, InitializeLookupModuleEventArgs<LookupOperationKindFilter> e)
    {
      e.Params.ActivityCodes = FunctionManagerClientHelper.GetSolutionActivityCodes();
      e.Params.SupportKinds = _supportKinds;
    }

    /// <summary>
    /// The surface lookup always edits user data without referential creation, and the SPE and ZNT
    /// flags come from the plot settings, where non-zero means managed. Both ZNT flags read the
    /// same IsZNTManaged setting.
    /// </summary>
    private void InitializeLookupSurface(object sender, InitializeLookupModuleEventArgs<LookupSurfaceFilter> e)
    {
      int operationKindwid = 0;
      e.Params.LoadingLevel = LoadingLevel.EntityToEdit;
      e.Params.DataKinds = DataKinds.User;
      e.Params.CanCreateUserDataFromReferential = false;
      e.Params.IsSPELiquidManureManaged = PlotSettings.IsSPELiquidManureManaged != 0;
      e.Params.IsSPEManureManaged = PlotSettings.IsSPEManureManaged != 0;
      e.Params.IsSPEOtherManaged = PlotSettings.IsSPEOtherManaged != 0;
      e.Params.IsZntAquaManaged = PlotSettings.IsZNTManaged != 0;
      e.Params.IsZntResidentManaged = PlotSettings.IsZNTManaged != 0;
      e.Params.SurfaceKinds = SurfaceKinds.None;
      // Only a positive kind id narrows the surface kinds. Fertilization allows SPE and
      // application-location surfaces, AssolementChange allows ZNT and application-location
      // surfaces, and any other kind keeps None.
      if (CurrentItems.CurrentItem.OperationKindId > 0)
      {
        operationKindwid = CurrentItems.CurrentItem.OperationKindId;
        if (operationKindwid == Convert.ToInt32(EnumHelperPV.StringValueOf(OperationKinds.Fertilization), CultureInfo.InvariantCulture))
        {
          e.Params.SurfaceKinds = SurfaceKinds.SPE | SurfaceKinds.ApplicationLocation;
        }
        else if (operationKindwid == Convert.ToInt32(EnumHelperPV.StringValueOf(OperationKinds.AssolementChange), CultureInfo.InvariantCulture))
        {
          e.Params.SurfaceKinds = SurfaceKinds.ZNT | SurfaceKinds.ApplicationLocation;
        }
      }
    }

    /// <summary>
    /// Equipment lookups are scoped to the filter's farm groups when a filter exists. They receive
    /// every equipment id on the current row and its current equipment id, with the company name
    /// column hidden.
    /// </summary>
    private void InitializeLookupEquipment(object sender, InitializeLookupModuleEventArgs<LookupEquipmentFilter> e)
    {
      if (Filter != null)
      {
        e.Params.FarmGroupIds = Filter.FarmGroupIds;
      }

      if (e.FilterParams != null)
      {
        e.Params.LoadingLevel = LoadingLevel.Filter;
        e.Params.FilterValue = e.FilterParams.Criteria.ToString();
      }
      else if (e.CurrentTrigger == InitializeTrigger.EditingEntering)
      {
        // Editing a new entity
        e.Params.LoadingLevel = LoadingLevel.EntityToEdit;
      }

      if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.OperationEquipments != null && CurrentItems.CurrentItem.OperationEquipments.Count > 0)
      {
        foreach (InputOperation.OperationEquipmentView operationEquipmentView in CurrentItems.CurrentItem.OperationEquipments)
        {
          if (e.Params.EquipmentIds == null)
          {
            e.Params.EquipmentIds = new List<Guid>();
          }

          e.Params.EquipmentIds.Add(operationEquipmentView.Id);
        }
      }

      if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.OperationEquipments.CurrentItem != null)
      {
        e.Params.CurrentEquipmentId = CurrentItems.CurrentItem.OperationEquipments.CurrentItem.Id;
      }
      e.Params.CompanyNameOverrideRightType = RightType.None;
      e.Params.InputKind = InputKinds.Lookup;
    }

    /// <summary>
    /// Third lookups allow organizations and roles and pass the current row's third ids and its
    /// current third. A farm group is set only when the filter's farms map to exactly one group;
    /// for example, farms spread over two groups leave FarmGroupId unset.
    /// </summary>
    private void InitializeLookupThird(object sender, InitializeLookupModuleEventArgs<LookupThirdFilter> e)
    {
      if (e.FilterParams != null)
      {
        e.Params.LoadingLevel = LoadingLevel.Filter;
        e.Params.FilterValue = e.FilterParams.Criteria.ToString();
      }
      else if (e.CurrentTrigger == InitializeTrigger.EditingEntering)
      {
        // Editing a new entity
        e.Params.LoadingLevel = LoadingLevel.EntityToEdit;
      }

      e.Params.ThirdCategories = ThirdCategories.Organization | ThirdCategories.Role;

      if (Filter != null)
      {
        var farmGroupIds = InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetFarmGroupIds(Filter.FarmIds);

        if (farmGroupIds != null && farmGroupIds.Count == 1)
        {
          e.Params.FarmGroupId = farmGroupIds[0];
        }
      }


      if (CurrentItems != null && CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.OperationThirds != null)
      {
        foreach (InputOperation.OperationThirdView operationThirdView in CurrentItems.CurrentItem.OperationThirds)
        {
          if (e.Params.AffectedThirds == null)
          {
            e.Params.AffectedThirds = new List<Guid>();
          }

          e.Params.AffectedThirds.Add(operationThirdView.Id);
        }

        if (CurrentItems.CurrentItem.OperationThirds.CurrentItem != null)
        {
          e.Params.CurrentThirdId = CurrentItems.CurrentItem.OperationThirds.CurrentItem.Id;
        }
      }
    }

    /// <summary>
    /// Initializer for the modal equipment lookup opened by ShowEquipmentLookupCommand. It shows
    /// the filter panel, keeps physical resources only, preselects the row's non-empty equipment
    /// ids and scopes by farm groups. A null Filter is first filled from the context defaults.
    /// </summary>
    private void InputOperationModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupEquipmentFilter> e)
    {
      e.Params.IsFilterShown = true;
      e.Params.InputKind = InputKinds.Lookup;
      e.Params.LoadingLevel = LoadingLevel.EntityToEdit;
      e.Params.EquipmentKindKinds = EquipmentKindKinds.PhysicalResource;

      if (Filter == null)
      {
        Filter = PVContextManager.DefaultFilterSettings;
      }

      e.Params.SelectedKeys = new HashSet<Guid>(CurrentItems.CurrentItem.OperationEquipments.Where(operationEquipment => GuidHelper.IsNullOrEmpty(operationEquipment.Id) == false).Select(operationEquipment => operationEquipment.Id));

      e.Params.FarmGroupIds = Filter.FarmGroupIds;
      e.Params.CompanyNameOverrideRightType = RightType.None;
      e.Params.InputKind = InputKinds.Lookup;
    }

    /// <summary>
    /// Initializer for the modal farm labor lookup; unlike the inline third lookup it allows the
    /// Role category only, preselects the row's non-empty third ids and sets a farm group only when
    /// exactly one is found.
    /// </summary>
    private void InputOperationModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupThirdFilter> e)
    {
      e.Params.IsFilterShown = true;
      e.Params.LoadingLevel = LoadingLevel.EntityToEdit;
      e.Params.ThirdCategories = ThirdCategories.Role;
      e.Params.SelectedKeys = new HashSet<Guid>(CurrentItems.CurrentItem.OperationThirds.Where(operationThird => GuidHelper.IsNullOrEmpty(operationThird.Id) == false).Select(operationThird => operationThird.Id));

      if (Filter == null)
      {
        Filter = PVContextManager.DefaultFilterSettings;
      }

      var farmGroupIds = InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetFarmGroupIds(Filter.FarmIds);

      if (farmGroupIds != null && farmGroupIds.Count == 1)
      {
        e.Params.FarmGroupId = farmGroupIds[0];
      }
      e.Params.InputKind = InputKinds.Lookup;
    }

    /// <summary>
    /// NavigatorRightType depends on how many rows are selected, so every selection change
    /// re-raises it.
    /// </summary>
    private void IsSelectedProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.List.Operation.Operation, EntityViewBase<Common.List.Operation.Operation>, bool> e)
    {
      RaisePropertyChanged("NavigatorRightType");
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<InputOperation.OperationView> e)
    {
      e.Message = new OperationDeleteManager(this).GetDeleteRequestMessage(false);
    }
    /// <summary>
    /// Kind of the last added operation, recorded on save and handed to
    /// OperationRule.InitializeDefaultValues for new rows; it is 0 until a row is added.
    /// </summary>
    private int _lastOperationKindId;

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
    {
      BusinessResult businessResult = new BusinessResult();
      OperationFilter operationFilter = new OperationFilter { DefaultFilterSettings = PVContextManager.DefaultFilterSettings };

      if (DeletedEntities.Count > 0)
      {
        // The delete manager's result replaces the empty result created above, so deletion
        // violations also count against e.Success.
        new OperationDeleteManager(this).TryDeleteEntities(out businessResult);
      }
      if (CurrentItems.CurrentItem != null)
      {
        if (CurrentItems.CurrentItem.IsAdded)
        {
          // The kind is recorded before the service call, so it changes even when the add fails.
          _lastOperationKindId = CurrentItems.CurrentItem.Entity.OperationKindId;
          ServiceProviderHelper<IInputOperationService>.Instance.AddOperation(CurrentItems.CurrentItem.Entity, out BusinessResult addResult);
          if (!addResult.HasViolations())
          {
            // Only a successfully added operation becomes movable.
            CurrentItems.CurrentItem.Entity.IsMovable = true;
          }
          businessResult.Merge(addResult);
        }
        else if (CurrentItems.CurrentItem.IsModified)
        {
          ServiceProviderHelper<IInputOperationService>.Instance.UpdateOperation(operationFilter, CurrentItems.CurrentItem.Entity, out BusinessResult updateResult);
          businessResult.Merge(updateResult);
        }

        if (businessResult.HasViolations())
        {
          CurrentItems.CurrentItem.ThrowBusinessResult(businessResult);
        }
      }

      e.Success = businessResult.HasViolations() == false;

      if (e.Success)
      {
        UpdateEconomicUIHelper.EconomicConceptNotify(EconomicConcept.OperationConcept,
          Context);
      }
    }

    /// <summary>
    /// Returns the next free Order: the highest existing Order plus one. For example, Orders 0, 1
    /// and 5 give 6. An empty list, or a single entity with an empty Id, gives 0.
    /// </summary>
    private int GetLatestOperationOrder()
    {
      OperationCollection sortedOperations = new OperationCollection(CurrentEntities.OrderByDescending(operation => operation.Order).ToList());

      if (CurrentEntities.Count == 1 && CurrentEntities[0].Id == Guid.Empty)
      {
        return 0;
      }

      if (sortedOperations.Count > 0)
      {
        return sortedOperations.First().Order + 1;
      }

      return 0;
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private void OperationViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Common.List.Operation.Operation, InputOperation.OperationView> e)
    {
      BusinessResult businessResult = new BusinessResult();
      OperationRule operationRule = new OperationRule();
      operationRule.InitializeDefaultValues(e.NewEntity, _lastOperationKindId, GetLatestOperationOrder(), businessResult);
      ThrowBusinessResult(businessResult);
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private void SurfaceKindIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.List.Operation.Operation, InputOperation.OperationView, Guid> e)
    {
      LookupSurface surface = null;

      if (GuidHelper.IsNullOrEmpty(e.CurrentValue) == false)
      {
        LookupSurfaceDataProvider provider = InstanceFor<LookupSurfaceDataProvider>(LookupSurfaceDataProvider.Description);
        LookupSurfaceFilter filter = new LookupSurfaceFilter
        {
          IdsToLoad = new HashSet<Guid> { e.CurrentValue },
          LoadingLevel = LoadingLevel.EntityToEdit
        };

        provider.GetEntities(filter, out BusinessResult businessResult);
        ThrowBusinessResult(businessResult);

        surface = InstanceFor<LookupSurfaceDataProvider>(LookupSurfaceDataProvider.Description).GetEntity(e.CurrentValue);
      }

      if (surface != null)
      {
        SurfaceKinds surfaceKinds = surface.SurfaceKind;
        // An empty SurfaceKindId on the current row is stored as null rather than Guid.Empty.
        Guid? guidValue = CurrentItems.CurrentItem.SurfaceKindId != Guid.Empty ? CurrentItems.CurrentItem.SurfaceKindId as Guid? : null;

        if ((surfaceKinds & SurfaceKinds.SPE) == SurfaceKinds.SPE || (surfaceKinds & SurfaceKinds.ApplicationLocation) == SurfaceKinds.ApplicationLocation)
        {
          CurrentItems.CurrentItem.SPEKindId = guidValue;
          CurrentItems.CurrentItem.ZNTKindId = null;
        }
        else if ((surfaceKinds & SurfaceKinds.ZNT) == SurfaceKinds.ZNT)
        {
          CurrentItems.CurrentItem.ZNTKindId = guidValue;
          CurrentItems.CurrentItem.SPEKindId = null;
        }
      }
    }

    /// <summary>
    /// Stores the given settings in Filter and clears the unit caches. It then loads operations
    /// with rights applied and the threshold ignored; the service filter itself is built from
    /// PVContextManager.DefaultFilterSettings. Lookups are initialized only when the service
    /// returned a collection, otherwise an empty one is used.
    /// </summary>
    public void LoadData(DefaultFilterSettings defaultFilterSettings)
    {
      OperationCollection operations = null;
      BusinessResult businessResult;
      OperationFilter filter = new OperationFilter
      {
        DefaultFilterSettings = PVContextManager.DefaultFilterSettings,
        RespectThreshold = false
      };
      Filter = defaultFilterSettings;
      _plotUnit = null;
      _drenchVolumeUnitSymbol = null;
      filter.ApplyRights = true;
      operations = ServiceProviderHelper<IInputOperationService>.Instance.LoadOperations(filter, out businessResult);
      if (operations != null)
      {
        businessResult = InitializeLookups(operations);
      }
      else
      {
        operations = new OperationCollection();
      }

      // Violations that are all of the Empty kind do not block loading; any other kind is thrown
      // and leaves CurrentEntities unchanged. Rows are loaded sorted by Order.
      if (businessResult.HasViolations() && businessResult.AllViolationsExcept(BusinessErrorKinds.Empty) != null && businessResult.AllViolationsExcept(BusinessErrorKinds.Empty).Count > 0)
      {
        ThrowBusinessResult(businessResult);
      }
      else
      {
        CurrentEntities.LoadFrom(operations.OrderBy(item => item.Order).ToList());
      }
    }

    /// <summary>
    /// Preloads the lookup providers with every id the loaded operations reference, so rows can
    /// show labels without one call per row. National operations are always queried; burying modes,
    /// delays, motivations, surfaces, water origins and renewable energies only when ids exist.
    /// Equipments and thirds are loaded only when the matching override right carries the Consult
    /// bit. The loads' results are merged into the one result returned.
    /// </summary>
    private BusinessResult InitializeLookups(OperationCollection operations)
    {
      BusinessResult result0;
      HashSet<Guid> farmLaborIds = new HashSet<Guid>();
      HashSet<Guid> equipmentIds = new HashSet<Guid>();
      HashSet<Guid> nationalOperationIds = new HashSet<Guid>();
      HashSet<Guid> burryingModeIds = new HashSet<Guid>();
      HashSet<Guid> burryingDelayIds = new HashSet<Guid>();
      HashSet<Guid> motivationIds = new HashSet<Guid>();
      HashSet<Guid> surfaceIds = new HashSet<Guid>();
      HashSet<short> waterOriginIds = new HashSet<short>();
      HashSet<short> renewableEnergyIds = new HashSet<short>();

      BusinessResult nationalOperationResult = new BusinessResult();
      BusinessResult burryingModeResult = new BusinessResult();
      BusinessResult burryingdelayResult = new BusinessResult();
      BusinessResult motivationResult = new BusinessResult();
      BusinessResult farmlaborResult = new BusinessResult();
      BusinessResult equipmentResult = new BusinessResult();

      ListLookupIds(operations, equipmentIds, farmLaborIds, nationalOperationIds, burryingModeIds, burryingDelayIds, motivationIds, surfaceIds, waterOriginIds, renewableEnergyIds);

      LookupOperationFilter lookupNationalOperationFilter = new LookupOperationFilter
      {
        IdsToLoad = nationalOperationIds,
        DataKinds = DataKinds.Application,
        LoadingLevel = LoadingLevel.KeyAndLabel,
        OperationInfoLevels = OperationInfoLevels.OperationLabel
      };

      InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description).GetEntities(lookupNationalOperationFilter, out BusinessResult nationalOperationBusinessResult);
      BusinessResult operationKindResult = new BusinessResult();
      if (burryingModeIds.Any())
      {
        LookupBurryingModeFilter lookupBurryingModeFilter = new LookupBurryingModeFilter
        {
          IdsToLoad = burryingModeIds,
          LoadingLevel = LoadingLevel.KeyAndLabel,
          DataKinds = DataKinds.Application
        };
        // The context providers for burying, delay and motivation are filled with application data
        // here, whereas the Add methods reload them with user data.
        InstanceFor<LookupBurryingModeDataProvider>(LookupBurryingModeDataProvider.ContextDescription).InitEntities(lookupBurryingModeFilter, out burryingModeResult);
      }
      if (burryingDelayIds.Any())
      {
        LookupBurryingDelayFilter lookupBurryingDelayFilter = new LookupBurryingDelayFilter
        {
          IdsToLoad = burryingDelayIds,
          LoadingLevel = LoadingLevel.KeyAndLabel,
          DataKinds = DataKinds.Application
        };
        InstanceFor<LookupBurryingDelayDataProvider>(LookupBurryingDelayDataProvider.ContextDescription).InitEntities(lookupBurryingDelayFilter, out burryingdelayResult);
      }
      if (motivationIds.Any())
      {
        LookupMotivationFilter lookupMotivationFilter = new LookupMotivationFilter
        {
          IdsToLoad = motivationIds,
          LoadingLevel = LoadingLevel.KeyAndLabel,
          DataKinds = DataKinds.Application
        };
        InstanceFor<LookupMotivationDataProvider>(LookupMotivationDataProvider.ContextDescription).InitEntities(lookupMotivationFilter, out motivationResult);
      }

      if (surfaceIds.Any())
      {
        LookupSurfaceFilter lookupSurfaceFilter = new LookupSurfaceFilter
        {
          IdsToLoad = surfaceIds,
          LoadingLevel = LoadingLevel.KeyAndLabel,
          DataKinds = DataKinds.Application
        };

        InstanceFor<LookupSurfaceDataProvider>(LookupSurfaceDataProvider.Description).GetEntities(lookupSurfaceFilter, out operationKindResult);
      }

      // Bitwise test on the computed right: the load runs only when the Consult bit is set in
      // EquipmentsOverrideRightType.
      if ((this.EquipmentsOverrideRightType & RightType.Consult) == RightType.Consult)
      {
        LookupEquipmentFilter lookupEquipmentFilter = new LookupEquipmentFilter
        {
          IdsToLoad = equipmentIds,
          LoadingLevel = LoadingLevel.KeyAndLabel,
          InputKind = InputKinds.Lookup
        };
        InstanceFor<LookupEquipmentDataProvider>(LookupEquipmentDataProvider.Description).GetEntities(lookupEquipmentFilter, out equipmentResult);
      }
      if ((this.FarmLaborsOverrideRightType & RightType.Consult) == RightType.Consult)
      {
        LookupThirdFilter lookupThirdFilter = new LookupThirdFilter
        {
          IdsToLoad = farmLaborIds,
          LoadingLevel = LoadingLevel.KeyAndLabel,
          ThirdCategories = ThirdCategories.Organization | ThirdCategories.Role
        };
        InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description).GetEntities(lookupThirdFilter, out farmlaborResult);
      }

      if (waterOriginIds.Any())
      {
        LookupWaterOriginFilter lookupWaterOriginFilter = new LookupWaterOriginFilter
        {
          IdsToLoad = waterOriginIds,
          LoadingLevel = LoadingLevel.KeyAndLabel
        };

        nationalOperationResult.Merge(InstanceFor<LookupWaterOriginDataProvider>(LookupWaterOriginDataProvider.Description).GetEntities(lookupWaterOriginFilter));
      }

      if (renewableEnergyIds.Any())
      {
        LookupRenewableEnergyFilter lookupRenewableEnergyFilter = new LookupRenewableEnergyFilter
        {
          IdsToLoad = renewableEnergyIds,
          LoadingLevel = LoadingLevel.KeyAndLabel
        };

        nationalOperationResult.Merge(InstanceFor<LookupRenewableEnergyDataProvider>(LookupRenewableEnergyDataProvider.Description).GetEntities(lookupRenewableEnergyFilter));
      }

      // Every unit is loaded at entity-to-edit level with no id filter, so the PlotUnit and
      // DrenchVolumeUnitSymbol reads can be served from the provider.
      InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntities(new LookupUnitFilter { LoadingLevel = LoadingLevel.EntityToEdit }, out BusinessResult unitBusinessResult);
      nationalOperationResult.Merge(unitBusinessResult);
      nationalOperationResult.Merge(equipmentResult);
      nationalOperationResult.Merge(farmlaborResult);
      nationalOperationResult.Merge(burryingModeResult);
      nationalOperationResult.Merge(burryingdelayResult);
      nationalOperationResult.Merge(motivationResult);
      nationalOperationResult.Merge(operationKindResult);

      result0 = nationalOperationResult;

      return result0;
    }

    /// <summary>
    /// Adds the id only when it is neither null nor Guid.Empty; the set drops duplicates.
    /// </summary>
    private static void AddNotNullableGuid(HashSet<Guid> ids, Guid? id)
    {
      if (GuidHelper.IsNullOrEmpty(id) == false)
      {
        ids.Add((Guid)id);
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private static void ListLookupIds(OperationCollection operations, HashSet<Guid> equipmentIds, HashSet<Guid> farmLaborIds, HashSet<Guid> nationalOperationIds,
      HashSet<Guid> burryingModeIds, HashSet<Guid> burryingDelayIds, HashSet<Guid> motivationIds, HashSet<Guid> surfaceIds, HashSet<short> waterOriginIds, HashSet<short> renewableEnergyIds)
    {
      foreach (Common.List.Operation.Operation item in operations)
      {
        item.IsMovable = true;
        if (item.OperationEquipments != null)
        {
          foreach (OperationEquipment operationEquipment in item.OperationEquipments)
          {
            // Child equipment and third ids are added without an empty check, unlike the
            // single-valued ids below.
            equipmentIds.Add(operationEquipment.Id);
          }
        }

        if (item.OperationThirds != null)
        {
          foreach (OperationThird operationThird in item.OperationThirds)
          {
            farmLaborIds.Add(operationThird.Id);
          }
        }
        AddNotNullableGuid(nationalOperationIds, item.NationalId);
        AddNotNullableGuid(burryingModeIds, item.BurryingModeId);
        AddNotNullableGuid(burryingDelayIds, item.BurryingDelayId);
        AddNotNullableGuid(motivationIds, item.MotivationId);
        // SPE and ZNT ids share one set, since both refer to surfaces loaded by the same provider.
        AddNotNullableGuid(surfaceIds, item.SPEKindId);
        AddNotNullableGuid(surfaceIds, item.ZNTKindId);
        // Water origin and renewable energy ids are short values and need only a HasValue check.
        if (item.WaterOriginId.HasValue)
        {
          waterOriginIds.Add(item.WaterOriginId.Value);
        }

        if (item.RenewableEnergyId.HasValue)
        {
          renewableEnergyIds.Add(item.RenewableEnergyId.Value);
        }
      }
    }
  }
}
