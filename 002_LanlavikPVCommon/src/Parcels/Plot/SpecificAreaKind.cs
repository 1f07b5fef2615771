namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Kind of a plot's specific area (PV_System.SpecificAreaKind).</summary>
    public enum SpecificAreaKind
    {
        Forbidden,
        Injected,
        EnFait,
        HVE,
        /// <summary>No specific area (the plot copy resets the kind to it); number chosen.</summary>
        None = 4
    }
}
