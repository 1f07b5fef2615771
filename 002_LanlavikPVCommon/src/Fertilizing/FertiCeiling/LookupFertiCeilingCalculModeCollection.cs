/*
 * A named list type of LookupFertiCeilingCalculMode entries, behaving as a plain List.
 */
namespace Lanlavik.PV.Common.Fertilizing.FertiCeiling
{
    public class LookupFertiCeilingCalculModeCollection : System.Collections.Generic.List<LookupFertiCeilingCalculMode>
    {
    }
}
