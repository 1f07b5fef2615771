using System;

namespace Lanlavik.PV.Common.Parcels.Islet
{
    /// <summary>Kinds of islet, as flags (PV.Islet.PVIsletKindId is tested with a bit mask).</summary>
    [Flags]
    public enum PVIsletKinds
    {
        None = 0,
        Main = 1,
        Secondary = 2,
        All = Main | Secondary,
        /// <summary>A trace: an islet drawn for reference only.</summary>
        Trace = 4,
        /// <summary>The PAC islet that holds the parcels (plots), of kind 1.</summary>
        Parcel = Main,
        /// <summary>The PAC islet as a cluster of plots, of kind 1 (the PAC islet diagnosis loads kind 1 only).</summary>
        Cluster = Main,

        // The names the map services give the kinds: an islet (main), all the islets with a code; the islets without
        // a code (free land use) and the ALRARIX islets take the next bits (numbers chosen).
        Islet = Main,
        AllIsletCodeKinds = All,
        NoIsletCode = 8,
        Alrarix = 16,
        /// <summary>The islets declared for aid (the map module's islet filter when none is asked for; number chosen).</summary>
        IsletWithAid = 32
    }
}
