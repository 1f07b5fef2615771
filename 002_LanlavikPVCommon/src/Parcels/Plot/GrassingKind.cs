namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A grassing kind (PV_System.GrassingKind).</summary>
    public class GrassingKind
    {
        public System.Guid Id { get; set; }
    }
}
