namespace Lanlavik.PV.Common.Initialization
{
    /// <summary>
    /// What a new domain's harvest year is initialised from: the given one, or the default ones when none.
    /// </summary>
    public class HarvestYearInitializationInfo
    {
        public List.HarvestYear.HarvestYear HarvestYear { get; set; }
    }
}
