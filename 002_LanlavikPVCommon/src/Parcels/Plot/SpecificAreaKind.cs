namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Kind of a plot's specific area (PV_System.SpecificAreaKind).</summary>
    public enum SpecificAreaKind
    {
        Forbidden,
        Injected,
        EnFait,
        HVE
    }
}
