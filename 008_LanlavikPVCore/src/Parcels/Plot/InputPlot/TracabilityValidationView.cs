using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action.InputAction;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot;

public class TracabilityValidationView : EntityViewBase<TracabilityValidation>
{
    #region User View
    [DependOn(nameof(UserId))]
    public string? UserName => ActionDescriptionView.GetUserName(this.Module, UserId);
    #endregion

    #region Generated code
    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Plot.TracabilityValidation, Lanlavik.PV.Core.Parcels.Plot.InputPlot.TracabilityValidationView> TracabilityValidationViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Plot.TracabilityValidation, Lanlavik.PV.Core.Parcels.Plot.InputPlot.TracabilityValidationView>();

    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.TracabilityValidation, Lanlavik.PV.Core.Parcels.Plot.InputPlot.TracabilityValidationView, System.Nullable<System.Guid>> UserIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.TracabilityValidation, Lanlavik.PV.Core.Parcels.Plot.InputPlot.TracabilityValidationView, System.Nullable<System.Guid>>("UserId");

    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.TracabilityValidation, Lanlavik.PV.Core.Parcels.Plot.InputPlot.TracabilityValidationView, System.Nullable<System.DateTime>> ValidationDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.TracabilityValidation, Lanlavik.PV.Core.Parcels.Plot.InputPlot.TracabilityValidationView, System.Nullable<System.DateTime>>("ValidationDate");

    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.TracabilityValidation, Lanlavik.PV.Core.Parcels.Plot.InputPlot.TracabilityValidationView, System.Nullable<bool>> IsValidProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.TracabilityValidation, Lanlavik.PV.Core.Parcels.Plot.InputPlot.TracabilityValidationView, System.Nullable<bool>>("IsValid");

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
    public System.Nullable<System.DateTime> ValidationDate
    {
        get
        {
            return  this.GetValue<System.Nullable<System.DateTime>>(ValidationDateProperty);
        }
        set
        {
            this.SetValue<System.Nullable<System.DateTime>>(ValidationDateProperty, value);
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public System.Nullable<bool> IsValid
    {
        get
        {
            return  this.GetValue<System.Nullable<bool>>(IsValidProperty);
        }
        set
        {
            this.SetValue<System.Nullable<bool>>(IsValidProperty, value);
        }
    }
    #endregion
}
