using Lanlavik.Data;

namespace Lanlavik.PV.Common.Mileos
{
    /// <summary>A Mileos producer organism, known by its name (the OAD phyto validation's organism lookup lists the names).</summary>
    public class LookupMileosOrganism
    {
        [Key]
        public string Name { get; set; }
    }
}
