/*
 * A Farmstar code filter adding nothing to the criteria inherited from FilterBase.
 */
namespace Lanlavik.PV.Common.Fertilizing
{
    public class FarmstarCodeFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
    }
}
