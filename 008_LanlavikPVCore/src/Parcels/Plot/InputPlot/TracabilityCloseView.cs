using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action.InputAction;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot;

public class TracabilityCloseView : EntityViewBase<TracabilityClose>
{
    #region User view
    [DependOn(nameof(UserId))]
    public string? UserName => ActionDescriptionView.GetUserName(this.Module, UserId);

    public void SetPropertiesWithoutEdit(TracabilityClose tc)
    {
        this.SetValueWithoutEdit(IsClosedProperty, tc.IsClosed);
        this.SetValueWithoutEdit(UTCDateProperty, tc.UTCDate);
        this.SetValueWithoutEdit(SyncDateUtcProperty, tc.SyncDateUtc);
        this.SetValueWithoutEdit(UserIdProperty, tc.UserId);
    }
    #endregion

    #region Generated code
    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Plot.TracabilityClose, Lanlavik.PV.Core.Parcels.Plot.InputPlot.TracabilityCloseView> TracabilityCloseViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Plot.TracabilityClose, Lanlavik.PV.Core.Parcels.Plot.InputPlot.TracabilityCloseView>();

    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.TracabilityClose, Lanlavik.PV.Core.Parcels.Plot.InputPlot.TracabilityCloseView, System.Nullable<bool>> IsClosedProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.TracabilityClose, Lanlavik.PV.Core.Parcels.Plot.InputPlot.TracabilityCloseView, System.Nullable<bool>>("IsClosed");

    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.TracabilityClose, Lanlavik.PV.Core.Parcels.Plot.InputPlot.TracabilityCloseView, System.Nullable<System.DateTime>> UTCDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.TracabilityClose, Lanlavik.PV.Core.Parcels.Plot.InputPlot.TracabilityCloseView, System.Nullable<System.DateTime>>("UTCDate");

    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.TracabilityClose, Lanlavik.PV.Core.Parcels.Plot.InputPlot.TracabilityCloseView, System.Nullable<System.DateTime>> SyncDateUtcProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.TracabilityClose, Lanlavik.PV.Core.Parcels.Plot.InputPlot.TracabilityCloseView, System.Nullable<System.DateTime>>("SyncDateUtc");

    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.TracabilityClose, Lanlavik.PV.Core.Parcels.Plot.InputPlot.TracabilityCloseView, System.Nullable<System.Guid>> UserIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.TracabilityClose, Lanlavik.PV.Core.Parcels.Plot.InputPlot.TracabilityCloseView, System.Nullable<System.Guid>>("UserId");

    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public System.Nullable<bool> IsClosed
    {
        get
        {
            return  this.GetValue<System.Nullable<bool>>(IsClosedProperty);
        }
        set
        {
            this.SetValue<System.Nullable<bool>>(IsClosedProperty, value);
        }
    }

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
    public System.Nullable<System.DateTime> SyncDateUtc
    {
        get
        {
            return  this.GetValue<System.Nullable<System.DateTime>>(SyncDateUtcProperty);
        }
        set
        {
            this.SetValue<System.Nullable<System.DateTime>>(SyncDateUtcProperty, value);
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
    #endregion
}
