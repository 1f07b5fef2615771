namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Recovery estimate of a Farmstar plot (the ids of PV_System.FarmstarRecoveryEstimate; 0 when none is chosen).</summary>
    public enum FarmstarRecoveryEstimate
    {
        /// <summary>Neither estimated nor given: the only estimate when the plot has no associated crop.</summary>
        NorP = 1
    }
}
