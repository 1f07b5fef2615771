namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot
{
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.Windows;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using System;
    using System.CodeDom.Compiler;

    /// <summary>
    /// Represents the PlotYieldHistory view.
    /// </summary>
    /// <remarks>
    /// <para>This entity is used to declare PlotYieldHistory entity properties.</para>
    /// </remarks>
    public class PlotYieldHistoryView
        : EntityViewBase<PlotYieldHistory>
    {
        static PlotYieldHistoryView()
        {
            ((ValuePropertyDescriptor<PlotYieldHistory, PlotYieldHistoryView, System.Nullable<System.Decimal>>)PlotYieldHistoryView.YieldMinusSixProperty).MinValue = 0;
            ((ValuePropertyDescriptor<PlotYieldHistory, PlotYieldHistoryView, System.Nullable<System.Decimal>>)PlotYieldHistoryView.YieldMinusFiveProperty).MinValue = 0;
            ((ValuePropertyDescriptor<PlotYieldHistory, PlotYieldHistoryView, System.Nullable<System.Decimal>>)PlotYieldHistoryView.YieldMinusFourProperty).MinValue = 0;
            ((ValuePropertyDescriptor<PlotYieldHistory, PlotYieldHistoryView, System.Nullable<System.Decimal>>)PlotYieldHistoryView.YieldMinusThreeProperty).MinValue = 0;
            ((ValuePropertyDescriptor<PlotYieldHistory, PlotYieldHistoryView, System.Nullable<System.Decimal>>)PlotYieldHistoryView.YieldMinusTwoProperty).MinValue = 0;
            ((ValuePropertyDescriptor<PlotYieldHistory, PlotYieldHistoryView, System.Nullable<System.Decimal>>)PlotYieldHistoryView.YieldMinusOneProperty).MinValue = 0;
        }

        
        #region Properties

        /// <summary>
        /// Decription of the property: YieldOneYearBeforeHarvest
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotYieldHistory, PlotYieldHistoryView, System.Nullable<System.Decimal>>
            YieldMinusOneProperty =
                new EntityValueProperty<PlotYieldHistory, PlotYieldHistoryView, System.Nullable<System.Decimal>>("YieldMinusOne");
        /// <summary>
        /// Decription of the property: YieldTwoYearsBeforeHarvest
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotYieldHistory, PlotYieldHistoryView, System.Nullable<System.Decimal>>
            YieldMinusTwoProperty =
                new EntityValueProperty<PlotYieldHistory, PlotYieldHistoryView, System.Nullable<System.Decimal>>("YieldMinusTwo");
        /// <summary>
        /// Decription of the property: YieldThreeYearsBeforeHarvest
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotYieldHistory, PlotYieldHistoryView, System.Nullable<System.Decimal>>
            YieldMinusThreeProperty =
                new EntityValueProperty<PlotYieldHistory, PlotYieldHistoryView, System.Nullable<System.Decimal>>("YieldMinusThree");
        /// <summary>
        /// Decription of the property: YieldFourYearsBeforeHarvest
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotYieldHistory, PlotYieldHistoryView, System.Nullable<System.Decimal>>
            YieldMinusFourProperty =
                new EntityValueProperty<PlotYieldHistory, PlotYieldHistoryView, System.Nullable<System.Decimal>>("YieldMinusFour");
        /// <summary>
        /// Decription of the property: YieldFiveYearsBeforeHarvest
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotYieldHistory, PlotYieldHistoryView, System.Nullable<System.Decimal>>
            YieldMinusFiveProperty =
                new EntityValueProperty<PlotYieldHistory, PlotYieldHistoryView, System.Nullable<System.Decimal>>("YieldMinusFive");
        /// <summary>
        /// Decription of the property: YieldSixYearsBeforeHarvest
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotYieldHistory, PlotYieldHistoryView, System.Nullable<System.Decimal>>
            YieldMinusSixProperty =
                new EntityValueProperty<PlotYieldHistory, PlotYieldHistoryView, System.Nullable<System.Decimal>>("YieldMinusSix");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<PlotYieldHistory, PlotYieldHistoryView> PlotYieldHistoryViewInstance = new EntityInstanceProperty<PlotYieldHistory, PlotYieldHistoryView>(); 
        /// <summary>
        /// Yield one year before the harvest.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Decimal> YieldMinusOne
        {
            get
            {
                return base.GetValue(YieldMinusOneProperty);
                
            }
            set
            {
                base.SetValue(YieldMinusOneProperty, value);
                
            }
        }
        /// <summary>
        /// Yield two years before the harvest.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Decimal> YieldMinusTwo
        {
            get
            {
                return base.GetValue(YieldMinusTwoProperty);
                
            }
            set
            {
                base.SetValue(YieldMinusTwoProperty, value);
                
            }
        }
        /// <summary>
        /// Yield three years before the harvest.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Decimal> YieldMinusThree
        {
            get
            {
                return base.GetValue(YieldMinusThreeProperty);
                
            }
            set
            {
                base.SetValue(YieldMinusThreeProperty, value);
                
            }
        }
        /// <summary>
        /// Yield four years before the harvest.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Decimal> YieldMinusFour
        {
            get
            {
                return base.GetValue(YieldMinusFourProperty);
                
            }
            set
            {
                base.SetValue(YieldMinusFourProperty, value);
                
            }
        }
        /// <summary>
        /// Yield five years before the harvest.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Decimal> YieldMinusFive
        {
            get
            {
                return base.GetValue(YieldMinusFiveProperty);
                
            }
            set
            {
                base.SetValue(YieldMinusFiveProperty, value);
                
            }
        }
        /// <summary>
        /// Yield six years before the harvest.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Decimal> YieldMinusSix
        {
            get
            {
                return base.GetValue(YieldMinusSixProperty);
                
            }
            set
            {
                base.SetValue(YieldMinusSixProperty, value);
                
            }
        }
        #endregion
    }
}
