using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.Windows.Data.PropertyDescription;
using System.CodeDom.Compiler;
using System;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using System.Windows.Media;

namespace Lanlavik.PV.Core.Parcels.Plot.Synthesis
{
    /// <summary>
    /// System view for layer <see cref="OperationItemLegend"/>
    /// </summary>
    public partial class OperationItemLegendView : EntityViewBase<OperationItemLegend>
    {
        public bool IsUpdateTrends
        {
            get => GetValue(IsUpdateTrendsProperty);
            set => SetValue(IsUpdateTrendsProperty, value);
        }
        public static readonly ViewBase<OperationItemLegend>.ViewValueProperty<OperationItemLegendView, bool> IsUpdateTrendsProperty = new ViewBase<OperationItemLegend>.ViewValueProperty<OperationItemLegendView, bool>(nameof(IsUpdateTrends));
        #region Properties
        /// <summary>Property <see cref="OperationItemLegendViewInstance"/></summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<OperationItemLegend, OperationItemLegendView> OperationItemLegendViewInstance = new EntityInstanceProperty<OperationItemLegend, OperationItemLegendView>();

        /// <summary>API property <see cref="OperationKindIdProperty"/>
        /// <para>
        /// Class representing an operation kind (Seeding, etc.)
        /// </para></summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? OperationKindId
        {
            get => GetValue(OperationKindIdProperty);
            set => SetValue(OperationKindIdProperty, value);
        }

        /// <summary>Property <see cref="OperationKindIdProperty"/></summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OperationItemLegend, OperationItemLegendView, int?> OperationKindIdProperty = new EntityValueProperty<OperationItemLegend, OperationItemLegendView, int?>(nameof(OperationKindId));

        /// <summary>API property <see cref="OperationNameProperty"/>
        /// <para>
        /// Operation label
        /// </para></summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string OperationName
        {
            get => GetValue(OperationNameProperty);
            set => SetValue(OperationNameProperty, value);
        }

        /// <summary>Property <see cref="OperationNameProperty"/></summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OperationItemLegend, OperationItemLegendView, string> OperationNameProperty = new EntityValueProperty<OperationItemLegend, OperationItemLegendView, string>(nameof(OperationName));

        /// <summary>API property <see cref="ColorProperty"/>
        /// <para>
        /// Operation color
        /// </para></summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? Color
        {
            get => GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        /// <summary>Property <see cref="ColorProperty"/></summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OperationItemLegend, OperationItemLegendView, int?> ColorProperty = new EntityValueProperty<OperationItemLegend, OperationItemLegendView, int?>(nameof(Color));
        #endregion

        public Brush SolidBrushColor
        {
            get
            {
                byte[] colors = BitConverter.GetBytes(Color.Value);
                return new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, colors[2], colors[1], colors[0]));
            }
        }

        #region TrendArrows

        public Dictionary<AmountKind, int?> CostTrends { get; set; }
        public Dictionary<AmountKind, int?> DurationTrends { get; set; }

        public static readonly ViewBase<OperationItemLegend>.ViewValueProperty<OperationItemLegendView, OperationDisplayedDataKind> OperationDisplayedDataKindProperty = new ViewBase<OperationItemLegend>.ViewValueProperty<OperationItemLegendView, OperationDisplayedDataKind>(nameof(OperationDisplayedDataKind), OperationDisplayedDataKind.AmountKind);
        public OperationDisplayedDataKind OperationDisplayedDataKind
        {
            get => GetValue(OperationDisplayedDataKindProperty);
            set => SetValue(OperationDisplayedDataKindProperty, value);
        }

        public static readonly ViewBase<OperationItemLegend>.ViewValueProperty<OperationItemLegendView, AmountKind> AmountKindProperty = new ViewBase<OperationItemLegend>.ViewValueProperty<OperationItemLegendView, AmountKind>(nameof(AmountKind), AmountKind.Standard);
        public AmountKind AmountKind
        {
            get => GetValue(AmountKindProperty);
            set => SetValue(AmountKindProperty, value);
        }

        [DependOn(nameof(OperationDisplayedDataKind))]
        [DependOn(nameof(AmountKind))]
        [DependOn(nameof(IsUpdateTrends))]
        public int? TrendArrow
        {
            get
            {
                int? result = null;

                switch (OperationDisplayedDataKind)
                {
                    case OperationDisplayedDataKind.AmountKind:
                        result = DurationTrends[AmountKind];

                        break;

                    case OperationDisplayedDataKind.Cost:
                        result = CostTrends[AmountKind];

                        break;

                }

                return result.HasValue ? result : null;
            }
        }
        #endregion

        public void UpdateDataKind(OperationDisplayedDataKind operationDisplayedDataKind, AmountKind amountKind)
        {
            OperationDisplayedDataKind = operationDisplayedDataKind;
            AmountKind = amountKind;
        }
    }
}
