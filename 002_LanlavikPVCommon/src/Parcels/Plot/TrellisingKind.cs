namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A trellising kind (PV_System.TrellisingKind).</summary>
    public class TrellisingKind
    {
        public System.Guid Id { get; set; }
    }
}
