using Lanlavik.PV.Common.Parcels.Plot.Graph;
using Lanlavik.PV.Common.Right;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Globalization;
using System.Text;

namespace Lanlavik.PV.Core.Parcels.Plot.Graph
{
    public class PlotGraphProfitabilityItemView : EntityViewBase<PlotGraphProfitabilityItem>
    {
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<PlotGraphProfitabilityItem, PlotGraphProfitabilityItemView> PlotGraphProfitabilityItemViewInstance = new EntityInstanceProperty<PlotGraphProfitabilityItem, PlotGraphProfitabilityItemView>();

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotGraphProfitabilityItem, PlotGraphProfitabilityItemView, Nullable<decimal>> GrossCreditProperty = new EntityValueProperty<PlotGraphProfitabilityItem, PlotGraphProfitabilityItemView, Nullable<decimal>>("GrossCredit");

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotGraphProfitabilityItem, PlotGraphProfitabilityItemView, Nullable<decimal>> WorkCostProperty = new EntityValueProperty<PlotGraphProfitabilityItem, PlotGraphProfitabilityItemView, Nullable<decimal>>("WorkCost");

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotGraphProfitabilityItem, PlotGraphProfitabilityItemView, Nullable<decimal>> ProportionnalCostProperty = new EntityValueProperty<PlotGraphProfitabilityItem, PlotGraphProfitabilityItemView, Nullable<decimal>>("ProportionnalCost");

        /// <summary>
        /// Gross Credit Value
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<decimal> GrossCredit
        {
            get
            {
                return this.GetValue<Nullable<decimal>>(GrossCreditProperty);
            }
            set
            {
                this.SetValue<Nullable<decimal>>(GrossCreditProperty, value);
            }
        }

        /// <summary>
        /// Culture Work Fees Value
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<decimal> WorkCost
        {
            get
            {
                return this.GetValue<Nullable<decimal>>(WorkCostProperty);
            }
            set
            {
                this.SetValue<Nullable<decimal>>(WorkCostProperty, value);
            }
        }

        /// <summary>
        /// Total Proportionner Cost Value
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<decimal> ProportionnalCost
        {
            get
            {
                return this.GetValue<Nullable<decimal>>(ProportionnalCostProperty);
            }
            set
            {
                this.SetValue<Nullable<decimal>>(ProportionnalCostProperty, value);
            }
        }

        static string _currencySymbol;
        /// <summary>
        /// Get if the graph has result to display
        /// </summary>
        public bool HasResult
        {
            get
            {
                return Cost != 0 || Credit != 0;
            }
        }

        /// <summary>
        /// Get the integer value of the Yield
        /// </summary>
        private int IYield
        {
            get
            {
                return (int)Math.Round(Yield, MidpointRounding.AwayFromZero);
            }
        }

        /// <summary>
        /// Get the Yield value
        /// </summary>
        private decimal Yield
        {
            get
            {
                if (Credit == 0 || Margin == 0)
                    return 0;
                else
                    return (Margin * 100) / Credit;
            }
        }

        /// <summary>
        /// Get the Credit Range start value
        /// </summary>
        public static decimal CreditRangeStartValue
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// get the Credit Range End Value
        /// </summary>
        public decimal CreditRangeEndValue
        {
            get
            {
                if (!HasResult)
                    return 0;

                if (IYield == 100)
                    return IYield;
                return Credit * 100 / (Credit + Cost) - 2;
            }
        }

        /// <summary>
        /// Get the Cost Range start value
        /// </summary>
        public decimal CostRangeStartValue
        {
            get
            {
                if (!HasResult)
                    return 0;

                if (IYield == 0 || IYield == 100)
                    return 0;

                return Credit * 100 / (Credit + Cost) - 1;
            }
        }

        /// <summary>
        /// get the Cost Range End Value
        /// </summary>
        public decimal CostRangeEndValue
        {
            get
            {
                if (!HasResult)
                    return 0;
                if (IYield == 0)
                    return 100;

                if (IYield == 100)
                    return 0;

                return 99;
            }
        }

        /// <summary>
        /// Get The Profitability Label
        /// </summary>
        public string ProfitabilityLabel
        {
            get
            {
                if (Credit <= 0)
                {
                    return "0%";
                }
                else
                {
                    return String.Format(CultureInfo.InvariantCulture, "{0:0}%", Yield);
                }
            }
        }

        /// <summary>
        /// Get the Credit tooltip
        /// </summary>
        public string CreditToolTip
        {
            get
            {
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.Graph.Message.TotalCredit", String.Format(CultureInfo.InvariantCulture, "{0:0.##}", Credit), _currencySymbol);
            }
        }

        /// <summary>
        /// Get the Cost tooltip
        /// </summary>
        public string CostToolTip
        {
            get
            {
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.Graph.Message.TotalCost", String.Format(CultureInfo.InvariantCulture, "{0:0.##}", Cost), _currencySymbol);
            }
        }

        /// <summary>
        /// Get Margin value rounded
        /// </summary>
        private decimal Margin
        {
            get
            {
                return Decimal.Round(Credit - Cost, 2, MidpointRounding.AwayFromZero);
            }
        }

        /// <summary>
        /// get Margin total value
        /// </summary>
        public string MarginValue
        {
            get
            {
                return String.Format(CultureInfo.InvariantCulture, "{0:0.##}{1}/{2}", Margin, FunctionManagerClientHelper.GetSolutionMainCurrencySymbol(Lanlavik.Windows.Rights.FunctionManager.Instance).CurrencySymbol, (ParentView as PlotGraphView).PlotUnitSymbol);
            }
        }

        /// <summary>
        /// Get Credit value rounded
        /// </summary>
        private decimal Credit
        {
            get
            {
                if (!GrossCredit.HasValue)
                    return 0;

                return Decimal.Round(GrossCredit.Value, 2, MidpointRounding.AwayFromZero);
            }
        }

        /// <summary>
        /// get Credit total value
        /// </summary>
        public string CreditValue
        {
            get
            {
                return String.Format(CultureInfo.InvariantCulture, "{0:0.##}{1}/{2}", Credit, FunctionManagerClientHelper.GetSolutionMainCurrencySymbol(Lanlavik.Windows.Rights.FunctionManager.Instance).CurrencySymbol, (ParentView as PlotGraphView).PlotUnitSymbol);
            }
        }

        /// <summary>
        /// Get Cost value rounded
        /// </summary>
        private decimal Cost
        {
            get
            {
                return Decimal.Round((WorkCost ?? 0) + (ProportionnalCost ?? 0), 2, MidpointRounding.AwayFromZero);
            }
        }

        /// <summary>
        /// get Cost total value
        /// </summary>
        public string CostValue
        {
            get
            {
                return String.Format(CultureInfo.InvariantCulture, "{0:0.##}{1}/{2}", Cost, FunctionManagerClientHelper.GetSolutionMainCurrencySymbol(Lanlavik.Windows.Rights.FunctionManager.Instance).CurrencySymbol, (ParentView as PlotGraphView).PlotUnitSymbol);
            }
        }

        /// <summary>
        /// Get ProportionalCost value
        /// </summary>
        public string ProportionalCostValue
        {
            get
            {
                if (ProportionnalCost.HasValue && ProportionnalCost.HasValue)
                    return String.Format(CultureInfo.InvariantCulture, "{0:0.##}{1}/{2}", ProportionnalCost.Value, FunctionManagerClientHelper.GetSolutionMainCurrencySymbol(Lanlavik.Windows.Rights.FunctionManager.Instance).CurrencySymbol, (ParentView as PlotGraphView).PlotUnitSymbol);
                else
                    return String.Empty;
            }
        }

        /// <summary>
        /// Static constructor
        /// </summary>
        static PlotGraphProfitabilityItemView()
        {
            _currencySymbol = FunctionManagerClientHelper.GetSolutionMainCurrencySymbol(Windows.Rights.FunctionManager.Instance).CurrencySymbol;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public PlotGraphProfitabilityItemView()
        {
        }

    }
}
