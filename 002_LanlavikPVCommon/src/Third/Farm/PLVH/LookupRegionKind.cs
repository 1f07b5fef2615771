namespace Lanlavik.PV.Common.Third.Farm.PLVH
{
    /// <summary>A PLVH region kind as lookup lists show it (its name in the user's language).</summary>
    public class LookupRegionKind
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
