/*
 * Lookup filter keyed by short that adds nothing to LookupFilterBase.
 */
namespace Lanlavik.PV.Common.Parcels.Plot.Cuaderno
{
    public class LookupGrassCoverActivityFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<short>
    {
    }
}
