/*
 * A filter for supply categories that adds nothing to FilterBase.
 */
namespace Lanlavik.PV.Common.Supply
{
    public class SupplyCategoryFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
    }
}
