namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>Parameters of the forecast decision-tool validity check: farm and harvest year ids (as text) and the caller's Meteus id.</summary>
    public class ValidOADPrevilisParams
    {
        public string FarmId { get; set; }

        public string HarvestYearId { get; set; }

        public string MeteusId { get; set; }
    }
}
