namespace Lanlavik.PV.Common.Map.Labels
{
    /// <summary>
    /// How the variables of a label are put together.
    /// </summary>
    public enum ConcatMode
    {
        /// <summary>All on one line, joined by a separator.</summary>
        Separator,
        /// <summary>One variable a line.</summary>
        LineFeed,
        /// <summary>On one line, " - " between the parts.</summary>
        Inline,
        /// <summary>One part a line.</summary>
        Stacked,
        /// <summary>One label for all the objects.</summary>
        OneLabelForAll,
        /// <summary>One variable a line (the screen's choice).</summary>
        Line,
        /// <summary>Variables separated by a tab (the screen's choice).</summary>
        tab,
    }
}
