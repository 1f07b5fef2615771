/*
 * A named list type of ItemDisplayComputeSupplyPrice entries, behaving as a plain List.
 */
namespace Lanlavik.PV.Common.Economic.Supply
{
    public class ItemDisplayComputeSupplyPriceCollection : System.Collections.Generic.List<ItemDisplayComputeSupplyPrice>
    {
    }
}
