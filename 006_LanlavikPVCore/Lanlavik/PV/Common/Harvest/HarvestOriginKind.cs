namespace Lanlavik.PV.Common.Harvest
{
    /// <summary>Where a harvest comes from: entered by hand or from a referential.</summary>
    public enum HarvestOriginKind
    {
        Manual = 0,
        /// <summary>Made by the user (IsCustom).</summary>
        Custom = 1,
        /// <summary>From the referential, for a crop.</summary>
        StandardCrop = 2,
        /// <summary>From the referential, for a variety.</summary>
        StandardVariety = 3,
        // The harvest screens' names of the same origins (a coded harvest is the user's own one, shown with the inventory icon)
        CodedHarvest = Custom,
        CropSpecies = StandardCrop,
        Crop = StandardCrop,
        BotanicalVariety = StandardVariety,
        VarietalTypology = StandardVariety
    }
}
