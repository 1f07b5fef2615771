/*
 * A named list type of LookupHarvestPriceKind entries, behaving as a plain List.
 */
namespace Lanlavik.PV.Common.Economic
{
    public class LookupHarvestPriceKindCollection : System.Collections.Generic.List<LookupHarvestPriceKind>
    {
    }
}
