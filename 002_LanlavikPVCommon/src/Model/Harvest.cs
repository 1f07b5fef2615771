namespace Lanlavik.PV.Common.Model
{
    /// <summary>A harvest (crop or variety, PV.Harvest) as the queries name its columns.</summary>
    public class Harvest
    {
        public System.Guid Id { get; set; }
    }
}
