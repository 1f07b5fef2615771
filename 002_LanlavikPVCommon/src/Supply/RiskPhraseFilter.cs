namespace Lanlavik.PV.Common.Supply
{
    /// <summary>Filter of the risk phrases: those of one supply, of one version.</summary>
    public class RiskPhraseFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public System.Guid? SupplyId { get; set; }

        public int? Version { get; set; }
    }
}
