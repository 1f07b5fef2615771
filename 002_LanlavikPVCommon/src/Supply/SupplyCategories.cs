namespace Lanlavik.PV.Common.Supply
{
    /// <summary>Categories of supplies (one type for 002 and 006: Undefined and Other name None and OtherSupply); powers of two so that categories combine (as in the parcel activity part: Phyto 1, Seed 2, Fertilizer 4, Other 8).</summary>
    [System.Flags] public enum SupplyCategories
    {
        None = 0,
        Undefined = None,
        /// <summary>No category known: a supply lookup by ids that restricts no category.</summary>
        Unknown = None,
        Phyto = 1,
        Seed = 2,
        Fertilizer = 4,
        OtherSupply = 8,
        Other = OtherSupply,
        All = Phyto | Seed | Fertilizer | OtherSupply,
        /// <summary>Solid fertilizer product (the data type of a fertilizer supply's product).</summary>
        FertiProductSolid = 16,
        SEEDS = Seed,
        FERTILIZER = Fertilizer,
        OTHERS_INPUT = OtherSupply,
        PHYTO = Phyto,

        // The names the engine's farm-labour and crop-action loads give the categories.
        Fert = Fertilizer,
        Ferti = Fertilizer,
        Seeds = Seed,
        Others = OtherSupply,
        ProtectFluid = 32,
        FertilizerSupply = Fertilizer,
        Phytosanitary = Phyto,
        /// <summary>The planting supplies (seeds and plants), as the ferti upgrade loads the sowing actions.</summary>
        Planting = Seed,
        /// <summary>The equipment the export's right check names beside the supplies (it never asks for it); number chosen.</summary>
        Equipment = 64,
        // The names the action DALs give the categories: every supply, and the Spanish notebook's (Cuaderno)
        // fertilizers, plant protection products, amendments and substrates (the last two bits of their own).
        Supply = All,
        Fertilizers = Fertilizer,
        PlantProtection = Phyto,
        Amendments = 256,
        Substrate = 128,
        Animal = 512,
        AnimalFood = 1024,
        Apport = 2048,
        Effluent = 4096,
        Elt = 8192,
        ExogenousOrganicMatters = 16384,
        FR_MINERALE = 32768,
        Input = 65536,
        MTEffluent = 131072,
        MineralFertilizer = 262144,
        OtherSupplies = 524288,
        Packaging = 1048576,
        PhytoTreatment = 2097152,
        Plant = 4194304,
        ProductFertilizer = 8388608,
        ProductionInput = 16777216,
        RAC = 33554432,
        RawMaterial = 67108864,
        Soil = 134217728,
        UniqueCost = 268435456,
        UnstoredSupplyOrStoredFunctionsAndThirds = 536870912,
        Variety = 1073741824
    }
}
