namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A variety (PV.Variety) as the queries name its columns.</summary>
    public class Variety
    {
        public System.Guid? VarietyId { get; set; }
    }
}
