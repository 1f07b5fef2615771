namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Which neighbour a navigation goes to from the current item (harvest year, selected concept): the item itself,
    /// the one before or the one after.
    /// </summary>
    public enum NavigationMode
    {
        None,
        Previous,
        Next,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        HarvestYear = 3,
        /// <summary>The plot screen's name of the previous harvest year.</summary>
        PreviousHarvestYear = Previous
    }
}
