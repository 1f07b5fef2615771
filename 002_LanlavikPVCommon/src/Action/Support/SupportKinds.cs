namespace Lanlavik.PV.Common.Action.Support
{
    /// <summary>Kinds of support an action is made on (the plot, "Parcelle", for the plot selection prints).</summary>
    public enum SupportKinds
    {
        None = 0,
        Parcelle = 1
    }
}
