using Lanlavik.PV.Common.Map.Representation;
using System;
using System.Linq;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Map.Representation.ConfigTheme
{
    public class NumericLegendSettingsView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Map.Representation.NumericLegendSettings>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        #region Property Descriptions
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Map.Representation.NumericLegendSettings, NumericLegendSettingsView> NumericLegendSettingsViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Map.Representation.NumericLegendSettings, NumericLegendSettingsView>();
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Representation.NumericLegendSettings, NumericLegendSettingsView, System.Guid> IdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Representation.NumericLegendSettings, NumericLegendSettingsView, System.Guid>("Id");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Representation.NumericLegendSettings, NumericLegendSettingsView, System.Guid> VariableIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Representation.NumericLegendSettings, NumericLegendSettingsView, System.Guid>("VariableId");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Representation.NumericLegendSettings, NumericLegendSettingsView, System.Nullable<decimal>> IncrementProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Representation.NumericLegendSettings, NumericLegendSettingsView, System.Nullable<decimal>>("Increment");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Representation.NumericLegendSettings, NumericLegendSettingsView, System.Nullable<decimal>> MinProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Representation.NumericLegendSettings, NumericLegendSettingsView, System.Nullable<decimal>>("Min");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Representation.NumericLegendSettings, NumericLegendSettingsView, System.Nullable<decimal>> MaxProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Representation.NumericLegendSettings, NumericLegendSettingsView, System.Nullable<decimal>>("Max");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Representation.NumericLegendSettings, NumericLegendSettingsView, System.Guid> UnitIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Representation.NumericLegendSettings, NumericLegendSettingsView, System.Guid>("UnitId");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Map.Representation.NumericLegendSettings, NumericLegendSettingsView, Lanlavik.PV.Common.Map.Representation.NumericLegendInterval, NumericLegendIntervalView> IntervalsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Map.Representation.NumericLegendSettings, NumericLegendSettingsView, Lanlavik.PV.Common.Map.Representation.NumericLegendInterval, NumericLegendIntervalView>("Intervals");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Representation.NumericLegendSettings, NumericLegendSettingsView, System.Nullable<System.Guid>> ThirdIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Representation.NumericLegendSettings, NumericLegendSettingsView, System.Nullable<System.Guid>>("ThirdId");
        static NumericLegendSettingsView()
        {
            NumericLegendSettingsViewInstance.Validating += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyValidatingEventArgs<Lanlavik.PV.Common.Map.Representation.NumericLegendSettings, NumericLegendSettingsView>>(NumericLegendSettingsViewInstance_Validating);
            IncrementProperty.Changed += IncrementProperty_Changed;
        }
        #endregion
        private static void IncrementProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Map.Representation.NumericLegendSettings, NumericLegendSettingsView, decimal?> e)
        {
            decimal? Increment = e.CurrentValue;
            if (Increment == 0)
            {
                e.EntityView.Increment = e.OldValue;
            }
        }
        private static void NumericLegendSettingsViewInstance_Validating(object sender, Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyValidatingEventArgs<Lanlavik.PV.Common.Map.Representation.NumericLegendSettings, NumericLegendSettingsView> e)
        {
            Lanlavik.Data.BusinessResult BusinessResult = NumericLegendRule.CheckNumericLegend(e.EntityView.UpdatingEntity);
            e.BusinessResult.Merge(BusinessResult);
            e.Handled = BusinessResult.HasViolations();
        }
        #region Properties
        public AspectView AspectMin
        {
            get { return Intervals.First(interval => interval.Min == null).Aspect; }
        }
        public AspectView AspectMax
        {
            get { return Intervals.First(interval => interval.Max == null).Aspect; }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid Id
        {
            get
            {
                return this.GetValue(IdProperty);
            }
            set
            {
                this.SetValue(IdProperty, value);
            }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid VariableId
        {
            get
            {
                return this.GetValue(VariableIdProperty);
            }
            set
            {
                this.SetValue(VariableIdProperty, value);
            }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> Increment
        {
            get
            {
                return this.GetValue(IncrementProperty);
            }
            set
            {
                this.SetValue(IncrementProperty, value);
            }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> Min
        {
            get
            {
                return this.GetValue(MinProperty);
            }
            set
            {
                this.SetValue(MinProperty, value);
            }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> Max
        {
            get
            {
                return this.GetValue(MaxProperty);
            }
            set
            {
                this.SetValue(MaxProperty, value);
            }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid UnitId
        {
            get
            {
                return this.GetValue(UnitIdProperty);
            }
            set
            {
                this.SetValue(UnitIdProperty, value);
            }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.Windows.Data.ListView<NumericLegendIntervalView> Intervals
        {
            get
            {
                return this.GetValue(IntervalsProperty);
            }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> ThirdId
        {
            get
            {
                return this.GetValue(ThirdIdProperty);
            }
            set
            {
                this.SetValue(ThirdIdProperty, value);
            }
        }
        #endregion
        public NumericLegendSettingsView()
        {
        }
    }
}
