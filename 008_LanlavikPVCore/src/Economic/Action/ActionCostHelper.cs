/*
 * Converts an action cost into the figure for the chosen amount kind and builds the matching unit
 * label from the main currency symbol.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;

namespace Lanlavik.PV.Core.Economic.Action
{
    public static class ActionCostHelper
    {
        /// <summary>
        /// The unit is the currency symbol alone for a total, or the currency over the plot unit,
        /// the yield unit or a thousand-feet resource string; unknown kinds give an empty string.
        /// </summary>
        public static string ComputeUnit(AmountKind amountKind, string plotUnitSymbol, string yieldSymbol)
        {
            switch (amountKind)
            {
                case AmountKind.Total:
                    return PVContextManager.GetCountryInfoFunction().MainCurrency.CurrencySymbol;

                case AmountKind.Plot:
                    return $"{PVContextManager.GetCountryInfoFunction().MainCurrency.CurrencySymbol}/{plotUnitSymbol}";

                case AmountKind.Yield:
                    return $"{PVContextManager.GetCountryInfoFunction().MainCurrency.CurrencySymbol}/{yieldSymbol}";

                case AmountKind.ThousandFoot:
                    return $"{PVContextManager.GetCountryInfoFunction().MainCurrency.CurrencySymbol}/{Lanlavik.ApplicationResources.Instance.GetString("Core.Economic.Action.CostGraph.ThousandFootMin")}";

                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Divides the cost by area or quantity, or takes it per thousand feet, to match
        /// ComputeUnit. For example, cost 500 on area 2 gives 250, and cost 30 for 6000 feet gives
        /// 30 × 1000 / 6000 = 5. A zero or null divisor returns 0 instead of throwing
        /// DivideByZeroException.
        /// </summary>
        public static decimal ConvertCost(AmountKind amountKind, decimal cost, decimal qte, int? feet, decimal area)
        {
            switch (amountKind)
            {
                case AmountKind.Total:
                    return cost;

                case AmountKind.Plot:
                    if (area == decimal.Zero)
                    {
                        return decimal.Zero;
                    }
                    return cost / area;

                case AmountKind.Yield:
                    if (qte == decimal.Zero)
                    {
                        return decimal.Zero;
                    }
                    return cost / qte;

                case AmountKind.ThousandFoot:
                    if (feet == null || feet == 0)
                    {
                        return decimal.Zero;
                    }
                    return cost * 1000 / feet.Value;

                default:
                    return cost;
            }
        }
    }
}
