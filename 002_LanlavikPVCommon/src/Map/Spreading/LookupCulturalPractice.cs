using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>A cultural practice of a spreading unit as the lookups list it, with its aspect.</summary>
    public class LookupCulturalPractice
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public Aspect Aspect { get; set; }
    }
}
