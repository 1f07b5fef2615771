using System;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Tells a business filter screen, through a UINotifier, that entities it filters on changed: what was done to them
    /// (the filter's caches are reloaded on a save or a delete, dropped otherwise).
    /// </summary>
    public class BusinessFilterNotifierEventArgs : EventArgs
    {
        /// <summary>What was done to the entities.</summary>
        public StateContextInfoLevel Action { get; set; }
    }
}
