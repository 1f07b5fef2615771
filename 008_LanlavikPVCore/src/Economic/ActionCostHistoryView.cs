namespace Lanlavik.PV.Core.Economic
{
    using System;
    using System.CodeDom.Compiler;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Economic;
    using Lanlavik.PV.Common.Economic.Action;
    using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
    using Lanlavik.PV.Core.Economic.Action;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;

    /// <summary>Entity view over action cost history.</summary>
    public class ActionCostHistoryView : EntityViewBase<ActionCostHistory>
    {
        #region Descriptions
        /// <summary>Definition of the ActionCostHistoryViewInstance view's property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<ActionCostHistory, ActionCostHistoryView> ActionCostHistoryViewInstance = new EntityInstanceProperty<ActionCostHistory, ActionCostHistoryView>();
        #endregion

        internal void AmountKindChanged()
        {
            RaiseDependOn("AmountKind");
        }

        #region Computed properties
        [DependOn("AmountKind")]
        public string TooltipTextEquipment
        {
            get
            {
                return ComputeTooltipText(CalculatedEconomicKind.Equipment, EquipmentCost.GetValueOrDefault(), ConvertedEquipmentCost);
            }
        }

        public AmountKind AmountKind
        {
            get
            {
                if (Module is ActionCostGraphModule)
                {
                    return ((ActionCostGraphModule)Module).AmountKind;
                }
                return AmountKind.PerHectare;
            }
        }

        private decimal Convert(AmountKind amountKind, decimal? cost)
        {
            if (Module is ActionCostGraphModule)
            {
                return ((ActionCostGraphModule)Module).Convert(amountKind, cost.GetValueOrDefault(), false);
            }
            else
            {
                return cost.GetValueOrDefault();
            }
        }

        [DependOn("AmountKind")]
        public string TooltipTextSupply
        {
            get
            {
                return ComputeTooltipText(CalculatedEconomicKind.Supply, SupplyCost.GetValueOrDefault(), ConvertedSupplyCost);
            }
        }

        [DependOn("AmountKind")]
        public string TooltipTextFarmlabor
        {
            get
            {
                return ComputeTooltipText(CalculatedEconomicKind.Farmlabor, FarmlaborCost.GetValueOrDefault(), ConvertedFarmlaborCost);
            }
        }

        [DependOn("AmountKind")]
        public string TooltipTextOperation
        {
            get
            {
                return ComputeTooltipText(CalculatedEconomicKind.Operation, OperationCost.GetValueOrDefault(), ConvertedOperationCost);
            }
        }

        public static string TooltipTextTotal
        {
            get 
            {
                return null;
            }
        }

        private string ComputeTooltipText(CalculatedEconomicKind kind, decimal value, decimal convertedValue)
        {
            if (value == 0)
            {
                return null;
            }
            string name = string.Empty;
            if (kind == CalculatedEconomicKind.Supply)
            {
                name = ApplicationResources.Instance.GetString("Core.Economic.Action.CostGraph.Supplies");
            }
            else
            {
                name = EnumHelper.GetResourceString(kind);
            }
            StringBuilder sb = new StringBuilder();
            sb.Append(name);
            sb.Append(" = ");
            sb.Append(string.Format(CultureInfo.CurrentCulture, "{0:### ##0.##}", convertedValue));
            if (Module is ActionCostGraphModule)
            {
                sb.Append(" " + ((ActionCostGraphModule)Module).ComputeChartTitlesUnit());
            }
            return sb.ToString();
        }


        [DependOn("AmountKind")]
        public decimal ConvertedSupplyCost
        {
            get
            {
                return Convert(this.AmountKind, SupplyCost);
            }
        }

        [DependOn("AmountKind")]
        public decimal ConvertedOperationCost
        {
            get
            {
                return Convert(this.AmountKind, OperationCost);
            }
        }

        [DependOn("AmountKind")]
        public decimal ConvertedFarmlaborCost
        {
            get
            {
                return Convert(this.AmountKind, FarmlaborCost);
            }
        }

        [DependOn("AmountKind")]
        public decimal ConvertedEquipmentCost
        {
            get
            {
                return Convert(this.AmountKind, EquipmentCost);
            }
        }

        [DependOn("AmountKind")]
        public string ConvertedTotalCost
        {
            get
            {
                if (this.TotalCost == 0)
                {
                    return null;
                }
                decimal result = this.ComputeTotalCost();
                StringBuilder sb = new StringBuilder();
                if (result < 1)
                {
                    sb.Append(string.Format(CultureInfo.CurrentCulture, "{0:0.###}", result));
                }
                else if (result < 10)
                {
                    sb.Append(string.Format(CultureInfo.CurrentCulture, "{0:0.##}", result));
                }
                else
                {
                    sb.Append(string.Format(CultureInfo.CurrentCulture, "{0:### ##0.##}", Math.Round(result, MidpointRounding.AwayFromZero)));
                }
                sb.Append(" " + PVContextManager.GetCountryInfoFunction().MainCurrency.CurrencySymbol);
                return sb.ToString();
            }
        }

        [DependOn("AmountKind")]
        public decimal ConvertedTotalCostYValue
        {
            get
            {
                if (this.TotalCost == 0)
                {
                    return 0;
                }
                return ComputeTotalCostYValue();
            }
        }

        private decimal ComputeTotalCostYValue()
        {
            // define column number
            int count = 1;
            if (this.ConvertedEquipmentCost > 0)
            {
                count++;
            }
            if (this.ConvertedSupplyCost > 0)
            {
                count++;
            }
            if (this.ConvertedFarmlaborCost > 0)
            {
                count++;
            }
            if (this.ConvertedOperationCost > 0)
            {
                count++;
            }
            return (this.ConvertedEquipmentCost + this.ConvertedSupplyCost + this.ConvertedFarmlaborCost + this.ConvertedOperationCost) / count;
        }

        private decimal ComputeTotalCost()
        {
            return Convert(this.AmountKind, EquipmentCost) + Convert(this.AmountKind, SupplyCost) + Convert(this.AmountKind, FarmlaborCost) + Convert(this.AmountKind, OperationCost);
        }
        #endregion

        #region Properties
        /// <summary>Definition of the <see cref="History" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ActionCostHistory, ActionCostHistoryView, string> HistoryProperty = new EntityValueProperty<ActionCostHistory, ActionCostHistoryView, string>("History");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string History
        {
            get
            {
                return GetValue(HistoryProperty);
            }

            set
            {
                SetValue(HistoryProperty, value);
            }
        }

        /// <summary>Definition of the <see cref="OperationCost" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ActionCostHistory, ActionCostHistoryView, decimal?> OperationCostProperty = new EntityValueProperty<ActionCostHistory, ActionCostHistoryView, decimal?>("OperationCost");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? OperationCost
        {
            get
            {
                return GetValue(OperationCostProperty);
            }

            set
            {
                SetValue(OperationCostProperty, value);
            }
        }

        /// <summary>Definition of the <see cref="FarmlaborCost" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ActionCostHistory, ActionCostHistoryView, decimal?> FarmlaborCostProperty = new EntityValueProperty<ActionCostHistory, ActionCostHistoryView, decimal?>("FarmlaborCost");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? FarmlaborCost
        {
            get
            {
                return GetValue(FarmlaborCostProperty);
            }

            set
            {
                SetValue(FarmlaborCostProperty, value);
            }
        }

        /// <summary>Definition of the <see cref="SupplyCost" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ActionCostHistory, ActionCostHistoryView, decimal?> SupplyCostProperty = new EntityValueProperty<ActionCostHistory, ActionCostHistoryView, decimal?>("SupplyCost");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? SupplyCost
        {
            get
            {
                return GetValue(SupplyCostProperty);
            }

            set
            {
                SetValue(SupplyCostProperty, value);
            }
        }

        /// <summary>Definition of the <see cref="EquipmentCost" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ActionCostHistory, ActionCostHistoryView, decimal?> EquipmentCostProperty = new EntityValueProperty<ActionCostHistory, ActionCostHistoryView, decimal?>("EquipmentCost");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? EquipmentCost
        {
            get
            {
                return GetValue(EquipmentCostProperty);
            }

            set
            {
                SetValue(EquipmentCostProperty, value);
            }
        }

        /// <summary>Definition of the <see cref="TotalCost" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ActionCostHistory, ActionCostHistoryView, decimal?> TotalCostProperty = new EntityValueProperty<ActionCostHistory, ActionCostHistoryView, decimal?>("TotalCost");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? TotalCost
        {
            get
            {
                return GetValue(TotalCostProperty);
            }

            set
            {
                SetValue(TotalCostProperty, value);
            }
        }
        #endregion
    }
}
