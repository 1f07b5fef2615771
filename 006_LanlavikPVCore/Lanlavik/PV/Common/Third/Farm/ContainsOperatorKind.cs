namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>
    /// How a farm search uses the harvest year: not at all, farms with a plot in that year (Contains) or without
    /// (NotContains); or a search on names that start with the text typed ("commence par"), where the year is left out.
    /// The first commit names the kinds and gives no numbers: they are chosen.
    /// </summary>
    public enum ContainsOperatorKind
    {
        None = 0,
        Contains = 1,
        NotContains = 2,
        StartsWith = 3,
        /// <summary>The name the farm business filter gives the "starts with" search.</summary>
        Begin = StartsWith
    }
}
