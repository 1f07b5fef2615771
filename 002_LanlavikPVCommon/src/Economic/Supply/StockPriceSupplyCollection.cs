/*
 * A named list type of StockPriceSupply entries, behaving as a plain List.
 */
namespace Lanlavik.PV.Common.Economic.Supply
{
    public class StockPriceSupplyCollection : System.Collections.Generic.List<StockPriceSupply>
    {
    }
}
