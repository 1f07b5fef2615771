namespace Lanlavik.PV.Engine.Fertilizing
{
    /// <summary>Frequencies of organic applications, as the engine's criteria give them (STD/BRET frequency of the
    /// crops, frequency of the meadows): an input every two, three or four years counts as a recent one. The
    /// numbers (their data values) are chosen here.</summary>
    public enum FertiFreqAppOrga
    {
        None = 0,
        EveryTwoYears = 2,
        EveryThreeYears = 3,
        EveryFourYears = 4,
        EveryThreeYearsMeadows = 13,
        EveryFourYearsMeadows = 14,
    }
}
