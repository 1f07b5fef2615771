/*
 * Holds the plots selected for an action and derives their total surface and display unit. Each
 * row is an ActionSelectedPlotView in the Plots list, and each row reads IsAdvised and SurfaceUnit
 * back from this view. SurfaceUnit chooses between the module's PlotUnit and the first plot's own
 * surface unit, depending on the action status and operation kind. ConvertedWorkedSurface converts
 * the summed surface into that unit.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Linq;

namespace Lanlavik.PV.Core.Action.SelectedPlot
{
  public class ActionSelectedPlotsView : EntityViewBase<ActionSelectedPlots>
  {
    public static readonly EntityInstanceProperty<ActionSelectedPlots, ActionSelectedPlotsView> ActionSelectedPlotsViewInstance = new EntityInstanceProperty<ActionSelectedPlots, ActionSelectedPlotsView>();
    /// <summary>
    /// Plots
    /// </summary>
    public ListView<ActionSelectedPlotView> Plots
    {
       get { return GetValue(PlotsProperty); }
       set { SetValue(PlotsProperty, value); }
    }
    public static readonly EntityListProperty<ActionSelectedPlots, ActionSelectedPlotsView, ActionSelectedPlot, ActionSelectedPlotView> PlotsProperty = new EntityListProperty<ActionSelectedPlots, ActionSelectedPlotsView, ActionSelectedPlot, ActionSelectedPlotView>("Plots");

    /// <summary>
    /// Tell if the action's status is Advised
    /// </summary>
    public bool IsAdvised 
    {
        // Evaluated from the entity's action description on every read. ActionRule decides which
        // status ids count as advised.
        get { return ActionRule.IsActionAdvised(Entity.Action.ActionDescription.ActionStatusId); }
    }

    /// <summary>
    /// WorkedSurface
    /// </summary>
    [DependOn("Plots[AnyItems].WorkedSurface")]
    public decimal WorkedSurface
    {
      // Sum of the row surfaces, and 0 for an empty list. For example, rows of 1.5 and 2.25 give
      // 3.75. The AnyItems dependency refreshes this when any row's WorkedSurface changes.
      get { return Plots.Sum(item => item.WorkedSurface); }
    }

    /// <summary>
    /// Surface unit
    /// </summary>
    public LookupUnit SurfaceUnit
    {
      get
      {
        var module = Module as IActionSelectedPlotsModule;
        if (module == null)
        {
          return null;
        }

        // Returning early on an empty list also guards the Plots.First() call further down.
        if (!IsAdvised || Plots.Count == 0)
        {
          return module.PlotUnit;
        }

        var lookupOperation = module.InstanceFor<LookupOperationDataProvider>().GetEntity(Entity.Action.ActionDescription.OperationId);

        if (lookupOperation == null)
        {
          return module.PlotUnit;
        }

        var operationKindEnum = (OperationKinds)lookupOperation.OperationKindId;
        // For these four operation kinds, the unit is the first row's plot SurfaceUnitId, looked
        // up in the application unit provider. Only that first plot decides the unit for the whole
        // list. Every other kind, or a missing operation, falls back to the module's PlotUnit.
        if (operationKindEnum == OperationKinds.PriseEnCompteDuNDP ||
            operationKindEnum == OperationKinds.Irrigation ||
            operationKindEnum == OperationKinds.Ressuyage ||
            operationKindEnum == OperationKinds.Chaulage)
        {
          LookupPlot lookupPlot = module
            .InstanceFor(LookupPlotDataProvider.Description)
            .GetEntity(Plots.First().PlotId);
          return module
            .InstanceFor(LookupUnitDataProvider.ApplicationDescription)
            .GetEntity(lookupPlot.SurfaceUnitId);
        }
        else
        {
          return module.PlotUnit;
        }
      }
    }

    /// <summary>
    /// Access to converted worked surface
    /// </summary>
    [DependOn("Plots[AnyItems].WorkedSurface")]
    public decimal ConvertedWorkedSurface
    {
      get
      {
        // As in the row view, a null module gives 0, and a module of another type throws.
        var module = (IActionSelectedPlotsModule)Module;
        if (module == null)
        {
          return 0;
        }

        // Converts the summed total from the module's PlotUnit into SurfaceUnit. For an action
        // that is not advised, SurfaceUnit is PlotUnit itself, so source and target units are the
        // same.
        return PlotRule.ConvertPlotSurface(WorkedSurface, module.PlotUnit, SurfaceUnit).Value;
      }
    }
  }
}
