namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot
{
    using Lanlavik.Windows;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using PV.Common.Fertilizing;
    using System;
    using System.CodeDom.Compiler;

    using Lanlavik.Data;

    /// <summary>
    /// Represents the PlotResult view.
    /// </summary>
    /// <remarks>
    /// <para>This entity is used to declare PlotResult entity properties.</para>
    /// </remarks>
    public class PlotResultView
        : EntityViewBase<PlotResult>
    {
        #region Internal properties

        /// <summary>
        /// Decription of the property: FertiElements
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotResult, PlotResultView, PV.Common.Fertilizing.FertiElements>
            FertiElementProperty =
                new EntityValueProperty<PlotResult, PlotResultView, PV.Common.Fertilizing.FertiElements>("FertiElement");
        /// <summary>
        /// Decription of the property: Guid
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotResult, PlotResultView, System.Guid>
            PlotIdProperty =
                new EntityValueProperty<PlotResult, PlotResultView, System.Guid>("PlotId");
        /// <summary>
        /// Decription of the property: Guid
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotResult, PlotResultView, System.Guid>
            FertiMethodIdProperty =
                new EntityValueProperty<PlotResult, PlotResultView, System.Guid>("FertiMethodId");
        /// <summary>
        /// Decription of the property: String
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotResult, PlotResultView, System.String>
            MainFormulaCodeProperty =
                new EntityValueProperty<PlotResult, PlotResultView, System.String>("MainFormulaCode");
        /// <summary>
        /// Decription of the property: String
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotResult, PlotResultView, System.String>
            MethodCodeProperty =
                new EntityValueProperty<PlotResult, PlotResultView, System.String>("MethodCode");
        /// <summary>
        /// Decription of the property: Nullable&lt;Boolean&gt;
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotResult, PlotResultView, System.Nullable<System.Boolean>>
            HasMethodChangedProperty =
                new EntityValueProperty<PlotResult, PlotResultView, System.Nullable<System.Boolean>>("HasMethodChanged");
        /// <summary>
        /// Decription of the property: Nullable&lt;Decimal&gt;
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotResult, PlotResultView, System.Nullable<System.Decimal>>
            RealizedOrganicIntakeDoseProperty =
                new EntityValueProperty<PlotResult, PlotResultView, System.Nullable<System.Decimal>>("RealizedOrganicIntakeDose");
        /// <summary>
        /// Decription of the property: Nullable&lt;Decimal&gt;
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotResult, PlotResultView, System.Nullable<System.Decimal>>
            RealizedMineralIntakeDoseProperty =
                new EntityValueProperty<PlotResult, PlotResultView, System.Nullable<System.Decimal>>("RealizedMineralIntakeDose");
        /// <summary>
        /// Decription of the property: Nullable&lt;Decimal&gt;
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotResult, PlotResultView, System.Nullable<System.Decimal>>
            PlannedOrganicIntakeDoseProperty =
                new EntityValueProperty<PlotResult, PlotResultView, System.Nullable<System.Decimal>>("PlannedOrganicIntakeDose");
        /// <summary>
        /// Decription of the property: Nullable&lt;Decimal&gt;
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotResult, PlotResultView, System.Nullable<System.Decimal>>
            PlannedMineralIntakeDoseProperty =
                new EntityValueProperty<PlotResult, PlotResultView, System.Nullable<System.Decimal>>("PlannedMineralIntakeDose");
        #endregion

        #region External properties

        /// <summary>
        ///  Converts the fertilization method code into a label
        /// </summary>	
        [DependOn("MethodCode")]
        public string FertiMethodName
        {
            get
            {
                return FertiMethodCode.GetFertiMethodName(this.MethodCode);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets all properties without editing.
        /// </summary>
        /// <param name="result">The result that owns the view.</param>
        public void SetPropertiesWithoutEdit(PlotResult result)
        {
            this.SetValueWithoutEdit(FertiElementProperty, result.FertiElement);
            this.SetValueWithoutEdit(MethodCodeProperty, result.MethodCode);
            this.SetValueWithoutEdit(FertiMethodIdProperty, result.FertiMethodId);
            this.SetValueWithoutEdit(HasMethodChangedProperty, result.HasMethodChanged);
            this.SetValueWithoutEdit(MainFormulaCodeProperty, result.MainFormulaCode);
            this.SetValueWithoutEdit(PlotIdProperty, result.PlotId);
            this.SetValueWithoutEdit(PlannedMineralIntakeDoseProperty, result.PlannedMineralIntakeDose);
            this.SetValueWithoutEdit(PlannedOrganicIntakeDoseProperty, result.PlannedOrganicIntakeDose);
            this.SetValueWithoutEdit(RealizedMineralIntakeDoseProperty, result.RealizedMineralIntakeDose);
            this.SetValueWithoutEdit(RealizedOrganicIntakeDoseProperty, result.RealizedOrganicIntakeDose);
        }

        /// <summary>
        /// Set method id without editing.
        /// </summary>
        /// <param name="methodId">The value to set.</param>
        public void SetMethodIdWithoutEdit(Guid? methodId)
        {
            if (!methodId.HasValue)
            {
                return;
            }

            this.SetValueWithoutEdit(FertiMethodIdProperty, methodId.Value);
        }
        #endregion

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<PlotResult, PlotResultView> PlotResultViewInstance = new EntityInstanceProperty<PlotResult, PlotResultView>(); 
        /// <summary>
        /// Realized organic intake dose.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Decimal> RealizedOrganicIntakeDose
        {
            get
            {
                return base.GetValue(RealizedOrganicIntakeDoseProperty);
                
            }
            set
            {
                base.SetValue(RealizedOrganicIntakeDoseProperty, value);
                
            }
        }
        /// <summary>
        /// Reporting value of the mineral product given to the surface of the plot.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Decimal> RealizedMineralIntakeDose
        {
            get
            {
                return base.GetValue(RealizedMineralIntakeDoseProperty);
                
            }
            set
            {
                base.SetValue(RealizedMineralIntakeDoseProperty, value);
                
            }
        }
        /// <summary>
        /// Planned organic intake dose.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Decimal> PlannedOrganicIntakeDose
        {
            get
            {
                return base.GetValue(PlannedOrganicIntakeDoseProperty);
                
            }
            set
            {
                base.SetValue(PlannedOrganicIntakeDoseProperty, value);
                
            }
        }
        /// <summary>
        /// Fertilization target for the mineral product given to the surface of the plot.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Decimal> PlannedMineralIntakeDose
        {
            get
            {
                return base.GetValue(PlannedMineralIntakeDoseProperty);
                
            }
            set
            {
                base.SetValue(PlannedMineralIntakeDoseProperty, value);
                
            }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public PV.Common.Fertilizing.FertiElements FertiElement
        {
            get
            {
                return base.GetValue(FertiElementProperty);
                
            }
            set
            {
                base.SetValue(FertiElementProperty, value);
                
            }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid PlotId
        {
            get
            {
                return base.GetValue(PlotIdProperty);
                
            }
            set
            {
                base.SetValue(PlotIdProperty, value);
                
            }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid FertiMethodId
        {
            get
            {
                return base.GetValue(FertiMethodIdProperty);
                
            }
            set
            {
                base.SetValue(FertiMethodIdProperty, value);
                
            }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.String MainFormulaCode
        {
            get
            {
                return base.GetValue(MainFormulaCodeProperty);
                
            }
            set
            {
                base.SetValue(MainFormulaCodeProperty, value);
                
            }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.String MethodCode
        {
            get
            {
                return base.GetValue(MethodCodeProperty);
                
            }
            set
            {
                base.SetValue(MethodCodeProperty, value);
                
            }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Boolean> HasMethodChanged
        {
            get
            {
                return base.GetValue(HasMethodChangedProperty);
                
            }
            set
            {
                base.SetValue(HasMethodChangedProperty, value);
                
            }
        }
    }
}
