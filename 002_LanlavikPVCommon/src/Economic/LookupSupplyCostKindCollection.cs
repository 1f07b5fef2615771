/*
 * A named list type of LookupSupplyCostKind entries, behaving as a plain List.
 */
namespace Lanlavik.PV.Common.Economic
{
    public class LookupSupplyCostKindCollection : System.Collections.Generic.List<LookupSupplyCostKind>
    {
    }
}
