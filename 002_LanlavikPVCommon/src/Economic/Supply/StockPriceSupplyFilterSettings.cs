namespace Lanlavik.PV.Common.Economic.Supply
{
    /// <summary>What the user filters the supply stocks on.</summary>
    public class StockPriceSupplyFilterSettings
    {
    }
}
