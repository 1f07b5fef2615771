namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>What is read of the fertilization list data: only what a lookup shows, or the names and values too.</summary>
    [System.Flags] public enum FertiListInfoLevel
    {
        None = 0,
        OnlyLookup = 1
    }
}
