using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action.InputAction;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot;

public class LastActionModificationView : EntityViewBase<LastActionModification>
{
    #region UserView
    [DependOn(nameof(UserId))]
    public string? UserName => ActionDescriptionView.GetLastUserModificationName(this.Module, this.Cause, this.UserId);
    #endregion

    #region Generated code
    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Plot.LastActionModification, Lanlavik.PV.Core.Parcels.Plot.InputPlot.LastActionModificationView> LastActionModificationViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Plot.LastActionModification, Lanlavik.PV.Core.Parcels.Plot.InputPlot.LastActionModificationView>();

    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.LastActionModification, Lanlavik.PV.Core.Parcels.Plot.InputPlot.LastActionModificationView, System.Nullable<System.DateTime>> UTCDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.LastActionModification, Lanlavik.PV.Core.Parcels.Plot.InputPlot.LastActionModificationView, System.Nullable<System.DateTime>>("UTCDate");

    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.LastActionModification, Lanlavik.PV.Core.Parcels.Plot.InputPlot.LastActionModificationView, System.Nullable<System.Guid>> UserIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.LastActionModification, Lanlavik.PV.Core.Parcels.Plot.InputPlot.LastActionModificationView, System.Nullable<System.Guid>>("UserId");

    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.LastActionModification, Lanlavik.PV.Core.Parcels.Plot.InputPlot.LastActionModificationView, Lanlavik.PV.Common.Action.ActionOrigins> CauseProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.LastActionModification, Lanlavik.PV.Core.Parcels.Plot.InputPlot.LastActionModificationView, Lanlavik.PV.Common.Action.ActionOrigins>("Cause");

    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public System.Nullable<System.DateTime> UTCDate
    {
        get
        {
            return  this.GetValue<System.Nullable<System.DateTime>>(UTCDateProperty);
        }
        set
        {
            this.SetValue<System.Nullable<System.DateTime>>(UTCDateProperty, value);
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public System.Nullable<System.Guid> UserId
    {
        get
        {
            return  this.GetValue<System.Nullable<System.Guid>>(UserIdProperty);
        }
        set
        {
            this.SetValue<System.Nullable<System.Guid>>(UserIdProperty, value);
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public Lanlavik.PV.Common.Action.ActionOrigins Cause
    {
        get
        {
            return  this.GetValue<Lanlavik.PV.Common.Action.ActionOrigins>(CauseProperty);
        }
        set
        {
            this.SetValue<Lanlavik.PV.Common.Action.ActionOrigins>(CauseProperty, value);
        }
    }
    #endregion
}
