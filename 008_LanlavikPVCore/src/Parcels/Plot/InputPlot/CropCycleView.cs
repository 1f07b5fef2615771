using System;
using System.Xml.Serialization;

using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using System.Windows;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot;

public class CropCycleView : EntityViewBase<CropCycle>
{
	#region Date View
	[DependOn(nameof(StartDate))]
	public FontStyle StartDateFontStyle
	{
        get
        {
            if (!StartDate.HasValue)
                return FontStyles.Italic;

            return FontStyles.Normal;
        }
	}

	[DependOn(nameof(StartDate))]
    public FontWeight StartDateFontWeight
	{
		get
		{
			if (!StartDate.HasValue)
				return FontWeights.Normal;

			return FontWeights.Bold;
		}
	}

    public void SetPropertiesWithoutEdit(CropCycle cc)
    {
        SetValueWithoutEdit(StartDateProperty, cc.StartDate);
        SetValueWithoutEdit(EndDateProperty, cc.EndDate);
        SetValueWithoutEdit(EstimatedStartDateProperty, cc.EstimatedStartDate);
    }

    #region ActualStartDate (depend on StartDate and EstimatedStartDate)
    [DependOn(nameof(StartDate), nameof(EstimatedStartDate))]
    public DateTime? EditableActualStartDate
    {
        get => StartDate ?? EstimatedStartDate;
        set
        {
            BeginEdit();
            StartDate = value;
        }
    }
    #endregion
    #endregion

    #region Generated code
    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Plot.CropCycle, Lanlavik.PV.Core.Parcels.Plot.InputPlot.CropCycleView> CropCycleViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Plot.CropCycle, Lanlavik.PV.Core.Parcels.Plot.InputPlot.CropCycleView>();

    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.CropCycle, Lanlavik.PV.Core.Parcels.Plot.InputPlot.CropCycleView, System.Nullable<System.DateTime>> StartDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.CropCycle, Lanlavik.PV.Core.Parcels.Plot.InputPlot.CropCycleView, System.Nullable<System.DateTime>>("StartDate");

    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.CropCycle, Lanlavik.PV.Core.Parcels.Plot.InputPlot.CropCycleView, System.Nullable<System.DateTime>> EndDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.CropCycle, Lanlavik.PV.Core.Parcels.Plot.InputPlot.CropCycleView, System.Nullable<System.DateTime>>("EndDate");

    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.CropCycle, Lanlavik.PV.Core.Parcels.Plot.InputPlot.CropCycleView, System.Nullable<System.DateTime>> EstimatedStartDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.CropCycle, Lanlavik.PV.Core.Parcels.Plot.InputPlot.CropCycleView, System.Nullable<System.DateTime>>("EstimatedStartDate");

    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.CropCycle, Lanlavik.PV.Core.Parcels.Plot.InputPlot.CropCycleView, System.Nullable<System.DateTime>> ActualStartDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.CropCycle, Lanlavik.PV.Core.Parcels.Plot.InputPlot.CropCycleView, System.Nullable<System.DateTime>>("ActualStartDate");

    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public System.Nullable<System.DateTime> StartDate
    {
        get
        {
            return  this.GetValue<System.Nullable<System.DateTime>>(StartDateProperty);
        }
        set
        {
            this.SetValue<System.Nullable<System.DateTime>>(StartDateProperty, value);
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public System.Nullable<System.DateTime> EndDate
    {
        get
        {
            return  this.GetValue<System.Nullable<System.DateTime>>(EndDateProperty);
        }
        set
        {
            this.SetValue<System.Nullable<System.DateTime>>(EndDateProperty, value);
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public System.Nullable<System.DateTime> EstimatedStartDate
    {
        get
        {
            return  this.GetValue<System.Nullable<System.DateTime>>(EstimatedStartDateProperty);
        }
        set
        {
            this.SetValue<System.Nullable<System.DateTime>>(EstimatedStartDateProperty, value);
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public System.Nullable<System.DateTime> ActualStartDate
    {
        get
        {
            return  this.GetValue<System.Nullable<System.DateTime>>(ActualStartDateProperty);
        }
        set
        {
            this.SetValue<System.Nullable<System.DateTime>>(ActualStartDateProperty, value);
        }
    }
    #endregion
}
