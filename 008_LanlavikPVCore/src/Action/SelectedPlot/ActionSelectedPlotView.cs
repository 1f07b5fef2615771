/*
 * Wraps one ActionSelectedPlot row as a bindable view owned by an ActionSelectedPlotsView. Stored
 * fields go through EntityValueProperty descriptors. The computed properties fetch the row's
 * LookupPlot by PlotId from the module's LookupPlotDataProvider on every read. PlotRule supplies
 * the plot kind image and label. Crop and variety come from the plot's own names, or from its
 * FertiDescription when the parent reports an advised action. The converted surface uses the
 * module's PlotUnit and the parent's SurfaceUnit.
 */
using Lanlavik.Data;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot;

namespace Lanlavik.PV.Core.Action.SelectedPlot
{
  public class ActionSelectedPlotView : EntityViewBase<ActionSelectedPlot>
  {
    /// <summary>Access to parent</summary>
    public ActionSelectedPlotsView Parent
    {
      // This is null when the parent view is missing or of another type. Crop, Variety and
      // ConvertedWorkedSurface dereference it, so the row must live inside an
      // ActionSelectedPlotsView.
      get { return ParentView as ActionSelectedPlotsView; }
    }
    public static readonly EntityInstanceProperty<ActionSelectedPlot, ActionSelectedPlotView> ActionSelectedPlotViewInstance = new EntityInstanceProperty<ActionSelectedPlot, ActionSelectedPlotView>();

    public System.Guid PlotId
    {
       get { return GetValue(PlotIdProperty); }
       set { SetValue(PlotIdProperty, value); }
    }
    public static readonly EntityValueProperty<ActionSelectedPlot, ActionSelectedPlotView, System.Guid> PlotIdProperty = new EntityValueProperty<ActionSelectedPlot, ActionSelectedPlotView, System.Guid>("PlotId");

    public decimal WorkedSurface
    {
       get { return GetValue(WorkedSurfaceProperty); }
       set { SetValue(WorkedSurfaceProperty, value); }
    }
    /// <summary>
    /// ConvertedWorkedSurface treats this stored value as being expressed in the module's PlotUnit.
    /// </summary>
    public static readonly EntityValueProperty<ActionSelectedPlot, ActionSelectedPlotView, decimal> WorkedSurfaceProperty = new EntityValueProperty<ActionSelectedPlot, ActionSelectedPlotView, decimal>("WorkedSurface");

    public System.Nullable<System.Guid> GrowthStageId
    {
       get { return GetValue(GrowthStageIdProperty); }
       set { SetValue(GrowthStageIdProperty, value); }
    }
    public static readonly EntityValueProperty<ActionSelectedPlot, ActionSelectedPlotView, System.Nullable<System.Guid>> GrowthStageIdProperty = new EntityValueProperty<ActionSelectedPlot, ActionSelectedPlotView, System.Nullable<System.Guid>>("GrowthStageId");

    public string Comment
    {
       get { return GetValue(CommentProperty); }
       set { SetValue(CommentProperty, value); }
    }
    public static readonly EntityValueProperty<ActionSelectedPlot, ActionSelectedPlotView, string> CommentProperty = new EntityValueProperty<ActionSelectedPlot, ActionSelectedPlotView, string>("Comment");

    public EntityKey PlotSurfaceId
    {
       get { return GetValue(PlotSurfaceIdProperty); }
       set { SetValue(PlotSurfaceIdProperty, value); }
    }
    public static readonly EntityValueProperty<ActionSelectedPlot, ActionSelectedPlotView, EntityKey> PlotSurfaceIdProperty = new EntityValueProperty<ActionSelectedPlot, ActionSelectedPlotView, EntityKey>("PlotSurfaceId");

    /// <summary>Get image Id corresponding to the PlotKind</summary>
    [DependOn("PlotId")]
    public string PVPlotKindImageId
    {
      get
      {
        // With no module or an empty PlotId there is nothing to look up, so this returns null.
        // PVPlotKindLabel returns an empty string in the same cases.
        if (Module == null || PlotId == Guid.Empty)
        {
          return null;
        }
        var lookupPlot = Module.InstanceFor(LookupPlotDataProvider.Description).GetEntity(PlotId);
        if (lookupPlot == null)
        {
          return null;
        }
        // The plot kind is stored as an integer and cast to PVPlotKinds before PlotRule maps it to
        // an image resource id.
        return PlotRule.GetImageResouceId((PVPlotKinds)lookupPlot.PVPlotKindId);
      }
    }

    /// <summary>Get plot kind label</summary>
    [DependOn("PlotId")]
    public string PVPlotKindLabel
    {
      get
      {
        if (Module == null || PlotId == Guid.Empty)
        {
          return string.Empty;
        }
        var lookupPlot = Module.InstanceFor(LookupPlotDataProvider.Description).GetEntity(PlotId);
        if (lookupPlot == null)
        {
          return string.Empty;
        }
        else
        {
          return PlotRule.GetLongPVPlotKindLabel((PVPlotKinds)lookupPlot.PVPlotKindId);
        }
      }
    }

    /// <summary>
    /// Access to associated crop
    /// </summary>
    [DependOn("PlotId")]
    public string Crop
    {
      get
      {
        if (Module == null || PlotId == Guid.Empty)
        {
          return string.Empty;
        }
        var lookupPlot = Module.InstanceFor(LookupPlotDataProvider.Description).GetEntity(PlotId);
        if (lookupPlot == null)
        {
          return string.Empty;
        }

        // When the action is not advised, the plot's own CropName is shown. When it is advised,
        // the crop name comes from FertiDescription, or an empty string if the plot has none. So
        // the same plot can show two different crops depending on the action status.
        if (!Parent.IsAdvised)
        {
          return lookupPlot.CropName;
        }

        if (lookupPlot.FertiDescription == null)
        {
          return string.Empty;
        }
        return lookupPlot.FertiDescription.FertiPlotCropName;
      }
    }

    /// <summary>
    /// Access to associated variety
    /// </summary>
    [DependOn("PlotId")]
    public string Variety
    {
      get
      {
        if (Module == null || PlotId == Guid.Empty)
        {
          return string.Empty;
        }
        var lookupPlot = Module.InstanceFor(LookupPlotDataProvider.Description).GetEntity(PlotId);
        if (lookupPlot == null)
        {
          return string.Empty;
        }

        // The switch works as it does for Crop: the plot's own VarietyName when not advised, the
        // FertiDescription variety when advised.
        if (!Parent.IsAdvised)
        {
          return lookupPlot.VarietyName;
        }

        if (lookupPlot.FertiDescription == null)
        {
          return string.Empty;
        }
        return lookupPlot.FertiDescription.FertiPlotVarietyName;
      }
    }

    /// <summary>
    /// Access to converted worked surface
    /// </summary>
    [DependOn("WorkedSurface")]
    public decimal ConvertedWorkedSurface
    {
      get
      {
        // This is a direct cast rather than "as". A null module gives 0, but a module that does
        // not implement IActionSelectedPlotsModule throws an InvalidCastException.
        var module = (IActionSelectedPlotsModule)Module;
        if (module == null)
        {
          return 0;
        }

        // Converts from the module's PlotUnit into the parent's SurfaceUnit. For an action that is
        // not advised, the two are the same unit. Value unwraps the nullable result of
        // ConvertPlotSurface.
        return PlotRule.ConvertPlotSurface(WorkedSurface, module.PlotUnit, Parent.SurfaceUnit).Value;
      }
    }
  }
}
