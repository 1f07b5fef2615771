namespace Lanlavik.PV.Common.Supply
{
    /// <summary>A toxicity class of the referential (PV.Toxicity).</summary>
    public class Toxicity
    {
        public int Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }
    }
}
