namespace Lanlavik.PV.Common.Third.Farm.PLVH
{
    /// <summary>A PLVH community as lookup lists show it (its name in the user's language).</summary>
    public class LookupCommunity
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
