/*
 * A named list type of StockPriceHarvest entries with ordinary List behaviour.
 */
namespace Lanlavik.PV.Common.Economic.Harvest
{
    public class StockPriceHarvestCollection : System.Collections.Generic.List<StockPriceHarvest>
    {
    }
}
