namespace Lanlavik.PV.Common.OAD
{
    /// <summary>Filter of the advice tool partners' lookup.</summary>
    public class LookupOADPartnerFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<System.Guid>
    {
        /// <summary>True when the user has no right to Spotifarm (function 287 blocked).</summary>
        public bool NoSpotifarmRight { get; set; }
    }
}
