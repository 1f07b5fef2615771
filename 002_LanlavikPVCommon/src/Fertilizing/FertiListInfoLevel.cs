namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>What is read of the fertilization list data: only what a lookup shows, or the names and values too.</summary>
    [System.Flags] public enum FertiListInfoLevel
    {
        None = 0,
        OnlyLookup = 1,
        // The levels the fertilizing services and screens ask for (the lists' crops, the main data, the simple
        // lookup); the load reads everything for them, as for None.
        CropInfoList = 2,
        MainInfo = 4,
        Simple = 8
    }
}
