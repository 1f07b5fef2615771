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
        /// <summary>The PAC view's names: the associated plot's specification, the crops (crop rotation) specification and
        /// its different mixed management, and the variety specification (numbers chosen past the others).</summary>
        AssociatedPlotSpecification = AssociatedPlot,
        Crops = 4,
        DifferentMixedManagement = 5,
        Variety = 6,
        // The grouped plot input's names (008 src/Parcels): numbers past the last.
        InFieldDiagnosis = 7,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        AssociatedCrop = 18,
        BeetSpecification = 19,
        CataplasmSpecification = 20,
        Crop = 21,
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
