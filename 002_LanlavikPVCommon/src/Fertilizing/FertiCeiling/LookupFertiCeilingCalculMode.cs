namespace Lanlavik.PV.Common.Fertilizing.FertiCeiling
{
    /// <summary>A mode of computing a fertilization ceiling as a lookup list shows it.</summary>
    public class LookupFertiCeilingCalculMode
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }
    }
}
