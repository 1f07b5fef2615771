using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Tells the open screens, through a UINotifier, that entities changed elsewhere: which ones (Ids) and how
    /// (Action), so that they reload or drop them.
    /// </summary>
    public class DataChangedNotifierEventArgs : EventArgs
    {
        /// <summary>The ids of the entities that changed.</summary>
        public List<Guid> Ids { get; set; } = new List<Guid>();

        /// <summary>What happened to them.</summary>
        public StateContextInfoLevel Action { get; set; }

        /// <summary>The harvest year the change belongs to (Guid.Empty when it belongs to none): the screens reload that year's data.</summary>
        public Guid HarvestYearId { get; set; }
    }
}
