namespace Lanlavik.PV.Common.Parcels.Plot.PERSynthesis
{
    /// <summary>The sowing kind of a crop line of the OFAG crop synthesis (read from its sowing kind id).</summary>
    public enum SowingKinds
    {
        Undefined = 0
    }
}
