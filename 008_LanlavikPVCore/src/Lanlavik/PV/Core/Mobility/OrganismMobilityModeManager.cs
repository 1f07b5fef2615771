using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// The mobility mode the client runs in (online on the central data, offline on a local copy, on a mobile device...),
    /// set once the client has started and read by the screens that offer or withhold a function in a mode.
    /// </summary>
    public static class OrganismMobilityModeManager
    {
        /// <summary>The mode the client runs in.</summary>
        public static OrganismMobilityMode CurrentMode { get; set; }

        /// <summary>Whether the local copy of the data the offline modes work on is initialised.</summary>
        public static bool IsLocalInitialized { get; set; }
    }
}
