namespace Lanlavik.PV.Common.Parcels.Plot.PERSynthesis
{
    /// <summary>The area over which the farm used the low-emission spreading technique during the harvest year.</summary>
    public class PERSynthesisTechEpand
    {
        public decimal Surface { get; set; }
    }
}
