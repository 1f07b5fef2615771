namespace Lanlavik.PV.Common.Action.Support
{
    /// <summary>Kinds of support an action is made on (the plot, "Parcelle", for the plot selection prints), as flags: an
    /// operation list may exclude several kinds, each sent as its number (PV_System.OperationKind.SupportKindId).</summary>
    [System.Flags]
    public enum SupportKinds
    {
        None = 0,
        Parcelle = 1,

        /// <summary>Made plot by plot: an action of this kind needs at least one plot.</summary>
        Individual = Parcelle,

        Plot = Parcelle,

        /// <summary>Made on equipment, with no plot.</summary>
        Equipment = 2,

        /// <summary>The support of a farm (its land); number chosen.</summary>
        Terrestrial = 4,
        Mechanization = 8,
        Reel = 16
    }
}
