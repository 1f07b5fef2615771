namespace Lanlavik.PV.Common.Economic.Operation
{
    public class OperationPriceFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public OperationPriceSettings OperationPriceSettings { get; set; }

        /// <summary>Only the operations used in an action.</summary>
        public bool OnlyLoadUsed { get; set; }
    }
}
