/*
 * A filter for supply kinds that adds nothing to FilterBase.
 */
namespace Lanlavik.PV.Common.Supply
{
    public class SupplyKindFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
    }
}
