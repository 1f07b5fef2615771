namespace Lanlavik.PV.Common.Action.Support
{
    /// <summary>Kinds of support an action is made on (the plot, "Parcelle", for the plot selection prints).</summary>
    public enum SupportKinds
    {
        None = 0,
        Parcelle = 1,

        /// <summary>Made plot by plot: an action of this kind needs at least one plot.</summary>
        Individual = Parcelle
    }
}
