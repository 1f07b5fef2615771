namespace Lanlavik.PV.Common.Loader
{
    /// <summary>
    /// How the rows of a load are fetched: all at once, or block by block.
    /// </summary>
    public enum LoadingType
    {
        WholeBlock,
        TopBySortByBlock
    }
}
