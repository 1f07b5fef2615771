/*
 * Adds computed, read-only values to the generated view used for purchase price calculation: a
 * cost, quantities and a price adjusted by the Conversion factor, and localized labels for the
 * input and output item kinds. Each numeric value is null when its source value is null.
 */
using Lanlavik.Windows.Data;
using System;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Economic.Supply;

namespace Lanlavik.PV.Core.Economic.Supply.InputComputeSupplyPrice
{
/// <summary>
/// Vue temporaire utilisée pour le calcul de prix d'achat
/// </summary>
public partial class ItemDisplayComputeSupplyPriceView
{

    public System.Nullable<decimal> InputCost
    {
        get
        {
            if (InputQuantity.HasValue && InputPrice.HasValue)
            {
                return InputQuantity * InputPrice;
            }
            return null;
        }
    }

    public System.Nullable<decimal> InputQuantityConverted
    {
        get
        {
            if (InputQuantity.HasValue)
            {
                // Whenever InputQuantity has a value, Conversion must have a nonzero value: .Value
                // throws on null and decimal division by zero throws. For example, quantity 10
                // with conversion 2 gives 5.
                return InputQuantity.Value / Conversion.Value;
            }
            return null;
        }
    }

    public System.Nullable<decimal> OutputQuantityConverted
    {
        get
        {
            if (OutputQuantity.HasValue)
            {
                return OutputQuantity.Value / Conversion.Value;
            }
            return null;
        }
    }

    public System.Nullable<decimal> InputPriceConverted
    {
        get
        {
            if (InputPrice.HasValue)
            {
                // Multiplies by the factor that quantities are divided by, so price 3 with
                // conversion 2 gives 6, and 5 × 6 still equals the InputCost of 10 × 3 = 30.
                return InputPrice.Value * Conversion.Value;
            }
            return null;
        }
    }

    public string InputKindLabel
    {
        get
        {
            return GetItemKindLabel(InputKind);
        }
    }

    public string OutputKindLabel
    {
        get
        {
            return GetItemKindLabel(OutputKind);
        }
    }

    public static string GetItemKindLabel(Lanlavik.PV.Common.Economic.Supply.ItemKind itemKind)
    {
        return Lanlavik.PV.Common.Printing.ResourceHelper.GetItemKindLabel(itemKind);
    }

}
}
