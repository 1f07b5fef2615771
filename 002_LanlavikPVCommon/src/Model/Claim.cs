namespace Lanlavik.PV.Common.Model
{
    /// <summary>A planting right claim (PV.Claim) as the queries name its columns.</summary>
    public class Claim
    {
        public System.Guid Id { get; set; }
    }
}
