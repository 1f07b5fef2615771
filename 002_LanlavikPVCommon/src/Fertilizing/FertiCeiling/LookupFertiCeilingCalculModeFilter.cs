/*
 * A lookup filter for ceiling calculation modes, adding nothing to LookupFilterBase.
 */
namespace Lanlavik.PV.Common.Fertilizing.FertiCeiling
{
    public class LookupFertiCeilingCalculModeFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
    }
}
