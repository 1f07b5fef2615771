namespace Lanlavik.PV.Common.Supply.Seed
{
    /// <summary>An origin of seeds (PV.SeedOrigin).</summary>
    public class SeedOrigin
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
