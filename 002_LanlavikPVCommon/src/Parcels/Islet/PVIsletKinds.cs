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
        ALRARIX = Alrarix,

        // The names the 007 islet services give: the field islet is the standard (PAC) islet that holds the planted
        // plots, the unit islet the secondary one; a trace (BMP) is an islet without crop. The plant (a farming
        // establishment, synced as SyncConcept.Plant) takes the next bit; the islet sync works on the field and unit
        // islets (Chai), the establishment sync on the plants (Etablissement).
        Field = Main,
        Unit = Secondary,
        Standard = Main,
        PAC = Main,
        Planted = Main,
        Normal = Main,
        PVIslet = Main,
        Plot = Main,
        Block = Main,
        BMP = Trace,
        WithoutCrop = Trace,
        /// <summary>A plant islet (PV.Islet.PVIsletKindId 32, number chosen): synchronised as its own concept.</summary>
        Plant = 32,
        Etablissement = Plant,
        Chai = Field | Unit,
        /// <summary>The islets declared for aid (the map module's islet filter when none is asked for; number chosen).</summary>
        IsletWithAid = 64,
        /// <summary>The islet screen's names: an ALRARIX islet, and an islet drawn on the map without a code (whose
        /// deletion speaks the map screen's messages; chosen).</summary>
        ALRARIXIslet = Alrarix,
        Map = NoIsletCode,
        Deleted = 128,
        PVPasDilot = 256,
        // The islet screen's names: a core islet (the standard one), a sketch (a trace drawn by hand, not projected; the
        // next bit), both of them (the widest filter), and the islet a plot's lookup creates (standard).
        Core = Main,
        Sketch = 512,
        Both = Core | Sketch,
        PlotIslet = Main
    }
}
