namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>Botanical species of a crop.</summary>
    public class BotanicalSpecies
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
