namespace Lanlavik.PV.Common.OAD
{
    /// <summary>Filter of the connected services' lookup: the services of one partner, all when none is given.</summary>
    public class LookupOADContractFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<System.Guid>
    {
        public System.Guid? PartnerId { get; set; }
    }
}
