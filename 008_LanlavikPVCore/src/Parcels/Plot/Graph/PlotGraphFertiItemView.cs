using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Media;
using Lanlavik;
using Lanlavik.Data;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels.Plot.Graph;
using Lanlavik.PV.Core.UI;

namespace Lanlavik.PV.Core.Parcels.Plot.Graph
{
    /// <summary>
    /// Implementation of the class PlotGraphFertiItemView
    /// </summary>
    public class PlotGraphFertiItemView : EntityViewBase<PlotGraphFertiItem>
    {
        /// <summary>
        /// Implements the Property FertiElementName
        /// </summary>
        public string FertiElementName
        {
            get
            {
                return EnumHelper.GetValueOfEnum<FertiElements>(FertiElementId.ToString()).ToString();
            }
        }
        /// <summary>
        /// Implements the Property ColorIntakes
        /// </summary>
        public static Brush ColorIntakes
        {
            get
            {
                return new SolidColorBrush(Color.FromRgb(137, 165, 79));
            }
        }
        /// <summary>
        /// Implements the Property ColorRemains
        /// </summary>
        public static Brush ColorRemains
        {
            get
            {
                return new SolidColorBrush(Color.FromRgb(65, 116, 167));
            }
        }
        /// <summary>
        /// Implements the Property ColorOvertaking
        /// </summary>
        public static Brush ColorOvertaking
        {
            get
            {
                return new SolidColorBrush(Color.FromRgb(172, 71, 67));
            }
        }
        /// <summary>
        /// Implements the Property Intakes
        /// </summary>
        public decimal Intakes
        {
            get
            {
                return Math.Min(RealizedValue.Value, EstimatedValue.Value);
            }
        }
        /// <summary>
        /// Implements the Property Remains
        /// </summary>
        public decimal Remains
        {
            get
            {
                return Math.Max(0, EstimatedValue.Value - RealizedValue.Value);
            }
        }
        /// <summary>
        /// Implements the Property Overtaking
        /// </summary>
        public decimal Overtaking
        {
            get
            {
                return Math.Max(0, RealizedValue.Value - EstimatedValue.Value);
            }
        }
        /// <summary>
        /// Implements the Property IntakesToolTip
        /// </summary>
        public string IntakesToolTip
        {
            get
            {
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.Graph.Message.Intaked", FertiElementName, string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.##}", Intakes), "kg/ha");
            }
        }
        /// <summary>
        /// Implements the Property RemainsToolTip
        /// </summary>
        public string RemainsToolTip
        {
            get
            {
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.Graph.Message.Remained", FertiElementName, string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.##}", Remains), "kg/ha");
            }
        }
        /// <summary>
        /// Implements the Property OvertakingToolTip
        /// </summary>
        public string OvertakingToolTip
        {
            get
            {
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.Graph.Message.Overtaked", FertiElementName, string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.##}", Overtaking), "kg/ha");
            }
        }
        /// <summary>
        /// Implements the Property FertiElementId
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? FertiElementId
        {
            get
            {
                return base.GetValue<int?>(FertiElementIdProperty);
            }
            set
            {
                base.SetValue<int?>(FertiElementIdProperty, value);
            }
        }
        /// <summary>
        /// Implements the Property EstimatedValue
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? EstimatedValue
        {
            get
            {
                return base.GetValue<decimal?>(EstimatedValueProperty);
            }
            set
            {
                base.SetValue<decimal?>(EstimatedValueProperty, value);
            }
        }
        /// <summary>
        /// Implements the Property RealizedValue
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? RealizedValue
        {
            get
            {
                return base.GetValue<decimal?>(RealizedValueProperty);
            }
            set
            {
                base.SetValue<decimal?>(RealizedValueProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<PlotGraphFertiItem, PlotGraphFertiItemView> PlotGraphFertiItemViewInstance = new EntityInstanceProperty<PlotGraphFertiItem, PlotGraphFertiItemView>();
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotGraphFertiItem, PlotGraphFertiItemView, int?> FertiElementIdProperty = new EntityValueProperty<PlotGraphFertiItem, PlotGraphFertiItemView, int?>("FertiElementId");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotGraphFertiItem, PlotGraphFertiItemView, decimal?> EstimatedValueProperty = new EntityValueProperty<PlotGraphFertiItem, PlotGraphFertiItemView, decimal?>("EstimatedValue");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotGraphFertiItem, PlotGraphFertiItemView, decimal?> RealizedValueProperty = new EntityValueProperty<PlotGraphFertiItem, PlotGraphFertiItemView, decimal?>("RealizedValue");
    }
}
