/*
 * A filter for seed origins that adds nothing to FilterBase.
 */
namespace Lanlavik.PV.Common.Supply.Seed
{
    public class SeedOriginFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
    }
}
