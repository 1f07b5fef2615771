namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>Where to look for the nearest harvest year of a fertilizer's data set: after or before the one asked for.</summary>
    public enum HarvsetYearPosition
    {
        Before = 0,
        After = 1
    }
}
