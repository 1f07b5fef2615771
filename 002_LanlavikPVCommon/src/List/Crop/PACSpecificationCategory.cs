namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>Category of the PAC specification of a PAC crop (PV.PACCrop.PACSpecificationCategoryId, read as its number;
    /// 0 when the crop has none). The first commit gives no numbers: they are chosen.</summary>
    public enum PACSpecificationCategory
    {
        None = 0,
        PacPlot = 1,
        CSP = 2,
        AssociatedPlot = 3,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        AssociatedCrop = 4,
        BeetSpecification = 5,
        CataplasmSpecification = 6,
        Crop = 7,
        FallowSpecification = 8,
        FiberPlantSpecification = 9,
        FruitVegetableSpecification = 10,
        GreenhouseSpecification = 11,
        LandCoveringSpecification = 12,
        MainSpeciesSpecification = 13,
        MeadowSpecification = 14,
        MeadowTypology = 15,
        SorghumSpecification = 16,
        Unknown = 17
    }
}
