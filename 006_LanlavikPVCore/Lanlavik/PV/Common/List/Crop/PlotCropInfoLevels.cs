using System;

namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>The crops of a plot by level (current, previous, undersown, next...), as flags.</summary>
    [Flags]
    public enum PlotCropInfoLevels
    {
        None = 0,
        Current = 1,
        Previous = 2,
        Penultimate = 4,
        Undersown = 8,
        UndersownPrevious = 16,
        Next = 32,
        NextNext = 64,
        NextUndersown = 128,
        /// <summary>The crop of the plot itself.</summary>
        Plot = 256,
        /// <summary>The crops a crop description shows: the current one and those before it.</summary>
        CROPDESCRIPTION = Current | Previous | Penultimate | Undersown | UndersownPrevious,
        All = Current | Previous | Penultimate | Undersown | UndersownPrevious | Next | NextNext | NextUndersown | Plot
    }
}
