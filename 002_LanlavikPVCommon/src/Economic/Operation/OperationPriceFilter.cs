namespace Lanlavik.PV.Common.Economic.Operation
{
    public class OperationPriceFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public OperationPriceSettings OperationPriceSettings { get; set; }
    }
}
