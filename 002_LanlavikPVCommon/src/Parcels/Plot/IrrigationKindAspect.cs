using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The domain aspect of an irrigation kind (PV.IrrigationKind_Aspect).</summary>
    public class IrrigationKindAspect
    {
        public IrrigationKind IrrigationKind { get; set; }

        /// <summary>How the objects of this value are drawn.</summary>
        public Aspect Aspect { get; set; }
    }
}
