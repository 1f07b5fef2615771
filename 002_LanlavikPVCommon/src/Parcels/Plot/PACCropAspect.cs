using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The domain aspect of a PAC crop (PV.PACCrop_Aspect).</summary>
    public class PACCropAspect
    {
        public System.Guid PACCropId { get; set; }

        /// <summary>How the objects of this value are drawn.</summary>
        public Aspect Aspect { get; set; }
    }
}
