using System;

namespace Lanlavik.PV.Common.Parcels.Plot.Specification
{
    /// <summary>A crop a specification excludes.</summary>
    public class ExcludedCrop
    {
        public Guid CropId { get; set; }
    }
}
