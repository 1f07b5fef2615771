namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A situation (PV_System.Situation).</summary>
    public class Situation
    {
        public System.Guid Id { get; set; }
    }
}
