namespace Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap
{
    using Lanlavik.Data;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;

    public class LegendChartView : EntityViewBase<Lanlavik.PV.Common.Map.Config.LegendChart>
    {
        #region Property descriptions

        /// <summary>
        /// Describes both the type (instance property) and the instance of the <see cref="LegendChartView" /> entity view.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Map.Config.LegendChart, LegendChartView> LegendChartViewInstance =
            new EntityInstanceProperty<Lanlavik.PV.Common.Map.Config.LegendChart, LegendChartView>();

        /// <summary>
        /// Describes the entity value property <see cref="LegendId" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Config.LegendChart, LegendChartView, System.Guid> LegendIdProperty =
            new EntityValueProperty<Lanlavik.PV.Common.Map.Config.LegendChart, LegendChartView, System.Guid>("LegendId");

        /// <summary>
        /// Describes the entity value property <see cref="ChartId" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Config.LegendChart, LegendChartView, System.Nullable<int>> ChartIdProperty =
            new EntityValueProperty<Lanlavik.PV.Common.Map.Config.LegendChart, LegendChartView, System.Nullable<int>>("ChartId");

        #endregion
        #region Generated code

        /// <summary>
        /// Gets or sets the value of the entity value property <see cref="LegendId" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid LegendId
        {
            get
            {
                return GetValue(LegendChartView.LegendIdProperty);
            }
            set
            {
                SetValue(LegendChartView.LegendIdProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the entity value property <see cref="ChartId" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> ChartId
        {
            get
            {
                return GetValue(LegendChartView.ChartIdProperty);
            }
            set
            {
                SetValue(LegendChartView.ChartIdProperty, value);
            }
        }
        #endregion
    }
}
