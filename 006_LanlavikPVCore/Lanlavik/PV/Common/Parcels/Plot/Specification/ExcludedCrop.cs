using System;

namespace Lanlavik.PV.Common.Parcels.Plot.Specification
{
    /// <summary>A crop a specification excludes.</summary>
    public class ExcludedCrop
    {
        /// <summary>Id of the crop (PV.Specification_ExcludedCrop.CropId).</summary>
        public Guid Id { get; set; }
    }
}
