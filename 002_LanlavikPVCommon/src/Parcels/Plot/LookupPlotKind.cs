using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A kind of plot as the lookup lists show it.</summary>
    public class LookupPlotKind
    {
        /// <summary>The kinds (PV.Plot.PVPlotKindId) of the current plot (the main crop) and of the previous and next
        /// plots of its cycle (the undersown ones), as the import checks their varieties.</summary>
        public const int Current = (int)PVPlotKinds.Main;
        public const int Previous = (int)PVPlotKinds.PreviousUndersown;
        public const int Next = (int)PVPlotKinds.NextUndersown;

        public int Id { get; set; }

        public string Name { get; set; }
    }
}
