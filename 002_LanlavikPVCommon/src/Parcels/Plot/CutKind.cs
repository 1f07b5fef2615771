namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A cut kind (PV_System.CutKind).</summary>
    public class CutKind
    {
        public System.Guid Id { get; set; }
    }
}
