/*
 * A named list type of ItemStockPriceSupply entries, behaving as a plain List.
 */
namespace Lanlavik.PV.Common.Economic.Supply
{
    public class ItemStockPriceSupplyCollection : System.Collections.Generic.List<ItemStockPriceSupply>
    {
    }
}
