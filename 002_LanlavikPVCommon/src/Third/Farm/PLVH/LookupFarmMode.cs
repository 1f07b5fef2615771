namespace Lanlavik.PV.Common.Third.Farm.PLVH
{
    /// <summary>A PLVH farm mode as lookup lists show it (its name in the user's language).</summary>
    public class LookupFarmMode
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
