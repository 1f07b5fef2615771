using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The domain aspect of a fertilizing advice tool (PV.OADFertilizing_Aspect).</summary>
    public class OADFertilizingAspect
    {
        public System.Guid OADFertilizingId { get; set; }

        /// <summary>How the objects of this value are drawn.</summary>
        public Aspect Aspect { get; set; }
    }
}
