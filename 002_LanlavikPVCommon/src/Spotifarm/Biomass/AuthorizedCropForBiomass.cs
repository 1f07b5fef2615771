using System;

namespace Lanlavik.PV.Common.Spotifarm.Biomass
{
    /// <summary>A ferti crop (and its crop) whose biomass Spotifarm may measure.</summary>
    public class AuthorizedCropForBiomass
    {
        public Guid FertiCropId { get; set; }

        public Guid CropId { get; set; }

        public string Code { get; set; }
    }
}
