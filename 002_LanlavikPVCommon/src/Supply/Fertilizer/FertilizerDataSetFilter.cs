/*
 * A filter for fertilizer data sets that adds nothing to FilterBase.
 */
namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    public class FertilizerDataSetFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
    }
}
