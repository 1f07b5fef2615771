namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A vine naming (PV.Naming).</summary>
    public class Naming
    {
        public System.Guid Id { get; set; }
    }
}
