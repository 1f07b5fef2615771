namespace Lanlavik.PV.Common.Supply
{
    /// <summary>Filter of the toxicities; SupplyId narrows them to those of one supply.</summary>
    public class ToxicityFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public System.Guid? SupplyId { get; set; }
    }
}
