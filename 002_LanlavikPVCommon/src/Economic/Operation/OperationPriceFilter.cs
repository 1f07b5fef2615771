namespace Lanlavik.PV.Common.Economic.Operation
{
    public class OperationPriceFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
    }
}
