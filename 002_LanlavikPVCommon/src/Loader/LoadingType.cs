namespace Lanlavik.PV.Common.Loader
{
    /// <summary>
    /// How the rows of a load are fetched: all at once, or block by block.
    /// </summary>
    public enum LoadingType
    {
        WholeBlock,
        TopBySortByBlock,
        /// <summary>Block by block, asked for explicitly: the first block's query also counts the rows, checked against the input threshold.</summary>
        Explicit,
        /// <summary>Block by block with no threshold on the rows, up to the number of blocks the input threshold allows
        /// (its BlockValue).</summary>
        Unlimited,
        All = WholeBlock,
        /// <summary>Page by page from the last loaded id (the action load's threshold).</summary>
        Paginated,
        /// <summary>The actions' own loading (the plot generation's retake of the actions); number past the others.</summary>
        Action = 5,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        AllDatas = 6,
        ByPage = 7,
        View = 8,
        Synchronous = 9,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        /// <summary>Blocks loaded side by side (the plot screen's actions: the number past the others).</summary>
        Parallel = 10
    }
}
