/*
 * A named list type of LookupFertiCeiling entries, behaving as a plain List.
 */
namespace Lanlavik.PV.Common.Fertilizing.FertiCeiling
{
    public class LookupFertiCeilingCollection : System.Collections.Generic.List<LookupFertiCeiling>
    {
    }
}
