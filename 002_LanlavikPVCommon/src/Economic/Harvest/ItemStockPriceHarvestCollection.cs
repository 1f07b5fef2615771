/*
 * A named list type of ItemStockPriceHarvest entries with ordinary List behaviour.
 */
namespace Lanlavik.PV.Common.Economic.Harvest
{
    public class ItemStockPriceHarvestCollection : System.Collections.Generic.List<ItemStockPriceHarvest>
    {
    }
}
